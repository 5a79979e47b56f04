/// <summary>
/// Plain data holders. FileUploadRequest is the body that RemoteFileUploader serializes to JSON.
/// CommandResult holds an exit code with output and error text. ActivationResponseCopy repeats
/// SerialActivationResponse's fields, but with an int Status and no module list.
/// </summary>
class FileUploadRequest
{
    public string Token { get; set; }
    public string SerialNumber { get; set; }
    public string FileName { get; set; }
}

class CommandResult
{
    internal int ExitCode { get; set; }
    internal string Output { get; set; }
    internal string Errors { get; set; }

}

class ActivationResponseCopy
{
    public string Serial { get; set; }
    public int RunningMode { get; set; }
    public int SubProductId { get; set; }

    public System.DateTime EndDate { get; set; }

    public bool Expired { get; set; }

    public int Status { get; set; }

    public string ResponseDescription { get; set; }

    public string HashKey { get; set; }

    public string LicenseText { get; set; }

    public string ProductCaption { get; set; }

}
