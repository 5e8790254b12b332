using System;

namespace MIROLIX.Core.Entities
{
    public class CoreSiteMapNode
    {
        public string key { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string imageurl { get; set; }
        /// <summary>
        /// All of the node's roles in one string, not a list.
        /// </summary>
        public string roles { get; set; }
        public string area { get; set; }
        public string controller { get; set; }
        public string action { get; set; }
        /// <summary>
        /// Not nullable: a node with no order given gets 0.
        /// </summary>
        public int order { get; set; }
        public int? changefrequencyid { get; set; }
        public int? updatepriorityid { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
