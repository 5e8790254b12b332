/*
 * Describes one site-map node as a flat record with no validation attributes. The node has a key,
 * a sort order, labels, an icon, role strings, and an area/controller/action target. It links to a
 * parent through keyparent. Many optional routing, URL, canonical and search-engine settings are
 * stored as strings, nullable flags or nullable numeric identifiers.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.Core.Web.WebSite.Areas.Core.Models
{
    public class SiteMapModel
    {
        [Display(Name = "Identificador")]
        public string key { get; set; }

        /// <summary>
        /// The order is a non-nullable int, so an unset node sorts with order 0.
        /// </summary>
        [Display(Name = "Orden")]
        public int order { get; set; }

        [Display(Name = "Nombre")]
        public string title { get; set; }

        [Display(Name = "Descripción")]
        public string description { get; set; }

        [Display(Name = "Ícono")]
        public string imageurl { get; set; }

        /// <summary>
        /// roles and Trueroles are two independent strings. Nothing in this class derives one from
        /// the other.
        /// </summary>
        [Display(Name = "Permiso")]
        public string roles { get; set; }

        [Display(Name = "Permisos")]
        public string Trueroles { get; set; }

        [Display(Name = "Área")]
        public string area { get; set; }

        [Display(Name = "Controller")]
        public string controller { get; set; }

        [Display(Name = "Acción")]
        public string action { get; set; }

        /// <summary>
        /// A parent is named by its key. Nothing here checks that the key exists or that the chain
        /// of parents never loops back.
        /// </summary>
        [Display(Name = "Padre")]
        public string keyparent { get; set; }

        public string httpmethod { get; set; }
        public string resourcekey { get; set; }
        public string targetframe { get; set; }
        public string imageurlprotocol { get; set; }
        public string imageurlhostname { get; set; }
        public string visibility { get; set; }
        public string visibilityprovider { get; set; }
        public string dynamicnodeprovider { get; set; }
        /// <summary>
        /// Like the other bool? settings, clickable keeps null distinct from false.
        /// </summary>
        public bool? clickable { get; set; }
        public string urlresolver { get; set; }
        public string url { get; set; }
        public bool? cacheresolvedurl { get; set; }
        public bool? includeambientvaluesinurl { get; set; }
        public string protocol { get; set; }
        public string hostName { get; set; }
        public string canonicalkey { get; set; }
        public string canonicalurl { get; set; }
        public string canonicalurlprotocol { get; set; }
        public string canonicalurlhostname { get; set; }
        /// <summary>
        /// These are nullable numeric identifiers that are not resolved within this class.
        /// </summary>
        public int? metarobotsvalueid { get; set; }
        public string route { get; set; }
        public string inheritedrouteparameters { get; set; }
        public string preservedrouteparameters { get; set; }
        public string provider { get; set; }
        public string sitemapfile { get; set; }
        public DateTime? lastmodifieddate { get; set; }
        public int? changefrequencyid { get; set; }
        public int? updatepriorityid { get; set; }
        /// <summary>
        /// Both timestamps are nullable here, unlike the non-nullable CreatedAt in EntityModel.
        /// </summary>
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
