using NLog;
using System;
using System.Xml.Serialization;

internal class ApplicationSettings : DBEncryptTool.AppSettings<ApplicationSettings>
{
    /// <summary>
    /// Starts unactivated, not verbose, with an empty serial and master key and new connection
    /// settings. ADbs, MasterKeySet, Version and CertificateThumbPrint keep their type defaults, so
    /// Version and CertificateThumbPrint start null.
    /// </summary>
    public ApplicationSettings() : base()
    {
        this.Serial = string.Empty;
        this.MasterKey = string.Empty;
        this.DbSettings = new ConnectionSettings();
        this.Activated = false;
        this.DbIsReady = false;
        this.Verbose = false;
    }

    public ConnectionSettings DbSettings { get; set; }
    /// <summary>
    /// Activation serial
    /// </summary>
    public string Serial { get; set; }
    /// <summary>
    /// Is this an ADBs encryption (UTC Time field instead of SYSTEM) 
    /// </summary>
    public bool ADbs { get; set; }
    /// <summary>
    /// Is database already taken care of for Dbe Encryption
    /// </summary>
    internal bool DbIsReady { get; set; }
    /// <summary>
    /// Is the system activated
    /// </summary>
    internal bool Activated { get; set; }
    /// <summary>
    /// Has the user changed Master Key once 
    /// </summary>
    internal bool MasterKeySet { get; set; }
    /// <summary>
    /// The master key which is part of Dbe SQL security scheme
    /// </summary>
    internal string MasterKey { get; set; }
    /// <summary>
    /// The version of the client
    /// </summary>
    internal string Version { get; set; }
    /// <summary>
    /// Enables VERBOSE mode trace, aka detailed trace
    /// </summary>
    internal bool Verbose { get; set; }

    /// <summary>
    /// The certificate thumbprint, to be used by Alwaysencrypted feature
    /// </summary>
    public string CertificateThumbPrint { get; set; }
}
