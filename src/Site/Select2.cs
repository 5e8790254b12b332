using System.Collections.Generic;

namespace MIROLIX.Core.Web.WebSite.Core.Controller
{
    /// <summary>
    /// One option of a Select2 search answer.
    /// </summary>
    public class Select2
    {
        public int id { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// A Select2 search answer: { "results": [ { "id", "text" } ] }.
    /// </summary>
    public class ResponseDataSelect2
    {
        public List<Select2> results { get; set; } = new List<Select2>();
    }
}
