using System;
using System.Collections.Generic;

namespace DBEncryptTool.Models
{
    /// <summary>
    /// Represents the response of an activation using a serial number
    /// </summary>
    public class SerialActivationResponse
    {
        /// <summary>
        /// Gets or sets the serial number
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Gets or sets the Running Mode (normal mode, over limitation mode)
        /// </summary>
        public int RunningMode { get; set; }

        /// <summary>
        /// Gets or sets the sub product ID - the exact version
        /// </summary>
        public int SubProductId { get; set; }

        /// <summary>
        /// Gets or sets the serial end date
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets a boolean value determining if the serial has expired or not
        /// </summary>
        public bool Expired { get; set; }

        /// <summary>
        /// Gets or sets the status of the response, zero for success other value indicates an error code
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// Gets or sets a brief description of the response
        /// </summary>
        public string ResponseDescription { get; set; }

        /// <summary>
        /// Gets or sets the hash value of the serial activation response
        /// </summary>
        public string HashKey { get; set; }

        /// <summary>
        /// Gets or sets the license text that needs to be displayed
        /// </summary>
        public string LicenseText { get; set; }

        /// <summary>
        /// Gets or sets the product caption
        /// </summary>
        public string ProductCaption { get; set; }

        /// <summary>
        /// Gets or sets the list of available modules
        /// </summary>
        public List<SModule> Modules { get; set; }
    }

    /// <summary>
    /// One entry of the Modules list. As a struct it is copied by value, so changing an element
    /// read from the list leaves the list's own element unchanged.
    /// </summary>
    public struct SModule
    {
        public string Token;
        public DateTime ExpirationDate;

        /// <summary>
        /// Sets both fields. A default SModule instead has a null Token and DateTime.MinValue as
        /// ExpirationDate, so readers must allow for both.
        /// </summary>
        public SModule(string token, DateTime expirationDate)
        {
            this.Token = token;
            this.ExpirationDate = expirationDate;
        }
    }
}
