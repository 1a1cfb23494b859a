namespace SoldeVex.ZentaRa.Product.Core.DataContract
{
    /// <summary>
    /// Outcome of a call made by a page: the success flag, a message and the data shown.
    /// </summary>
    public class SolreraResult
    {
        public bool success { get; set; }
        public MessageResult message { get; set; } = new MessageResult();
        public object data { get; set; }
    }

    /// <summary>
    /// A message for the page: type "S", "W" or "E", its text, and the action asked of the user.
    /// </summary>
    public class MessageResult
    {
        public string type { get; set; }
        public string text { get; set; }
        public string action { get; set; }
    }
}
