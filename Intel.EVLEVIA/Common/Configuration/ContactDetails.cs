namespace Intel.EVLEVIA.Common.Configuration
{
    /// <summary>
    /// How to reach the company that supports this installation.
    /// </summary>
    public class ContactDetails
    {
        public string CompanyName { get; set; }
        public string CompanyWebsite { get; set; }
        public string SupportEmail { get; set; }
        public string SupportPhoneNumber { get; set; }
        public string CompanyMailingAddress { get; set; }
    }
}
