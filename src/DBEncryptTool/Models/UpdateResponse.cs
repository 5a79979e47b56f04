namespace DBEncryptTool.Models
{
    /// <summary>
    /// Represents an update response 
    /// </summary>
    public class UpdateResponse
    {
        /// <summary>
        /// Gets or sets the serial number
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Gets or sets the dkey
        /// </summary>
        public string Dkey { get; set; }

        /// <summary>
        /// Gets or sets the link of the install file
        /// </summary>
        public string FileUrl { get; set; }

        /// <summary>
        /// Gets or sets the length of the install file
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the version of the install file
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the status code of the response
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The description of the response
        /// </summary>
        public string ResponseDescription { get; set; }
    }
}
