/// <summary>
/// The server to connect to and the login. Password holds Encryptor.Encrypt's output, never the
/// plain text.
/// </summary>
internal class ConnectionSettings
{
    public string Server { get; set; }
    public bool IntegratedSecurity { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
}
