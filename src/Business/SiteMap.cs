using System;
using System.Data;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Business
{
    /// <summary>
    /// The nodes of the site's menu (coresitemapnode), with their columns under the names the
    /// site map uses: key, keyparent, order and so on.
    /// </summary>
    public class SiteMap : BusinessBase
    {
        private const string SelectNodes =
            "SELECT n.NodeKey AS \"key\", n.KeyParent AS keyparent, n.Title AS title, n.Description AS description, " +
            "n.ImageUrl AS imageurl, n.Roles AS roles, n.Area AS area, n.Controller AS controller, n.Action AS action, " +
            "n.NodeOrder AS \"order\", n.ChangeFrequencyId AS changefrequencyid, n.UpdatePriorityId AS updatepriorityid, " +
            "n.CreatedAt, n.UpdatedAt, p.Title AS parenttitle " +
            "FROM coresitemapnode n " +
            "LEFT JOIN coresitemapnode p ON p.NodeKey = n.KeyParent ";

        /// <summary>
        /// Every node with parenttitle, its parent's title: the top nodes first, then each
        /// parent's children in their order.
        /// </summary>
        public DataTable SelectAll()
        {
            return Query(SelectNodes + "ORDER BY p.Title NULLS FIRST, n.NodeOrder, n.Title");
        }

        public DataTable SelectOne(string key)
        {
            return Query(SelectNodes + "WHERE n.NodeKey = @p0", key);
        }

        public CoreSiteMapNode SelectOneEntity(string key)
        {
            DataTable table = SelectOne(key);
            return table != null && table.Rows.Count > 0 ? ToEntity(table.Rows[0]) : null;
        }

        /// <summary>
        /// Adds the node under keyParent (none when empty); the new node's key, or null when it
        /// fails.
        /// </summary>
        public string InsertOne(CoreSiteMapNode node, string keyParent)
        {
            return Scalar(
                "INSERT INTO coresitemapnode (KeyParent, Title, Description, ImageUrl, Roles, Area, Controller, Action, NodeOrder, " +
                "ChangeFrequencyId, UpdatePriorityId, CreatedAt) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11) RETURNING NodeKey",
                ParentOrNull(keyParent), node.title, node.description, node.imageurl, node.roles, node.area, node.controller,
                node.action, node.order, node.changefrequencyid, node.updatepriorityid, node.CreatedAt ?? DateTime.Now);
        }

        /// <summary>
        /// Saves the node and moves it under keyParent (none when empty); the node's key, or null
        /// when it fails.
        /// </summary>
        public string UpdateOne(CoreSiteMapNode node, string keyParent)
        {
            bool updated = Execute(
                "UPDATE coresitemapnode SET KeyParent = @p1, Title = @p2, Description = @p3, ImageUrl = @p4, Roles = @p5, Area = @p6, " +
                "Controller = @p7, Action = @p8, NodeOrder = @p9, ChangeFrequencyId = @p10, UpdatePriorityId = @p11, UpdatedAt = now() " +
                "WHERE NodeKey = @p0",
                node.key, ParentOrNull(keyParent), node.title, node.description, node.imageurl, node.roles, node.area, node.controller,
                node.action, node.order, node.changefrequencyid, node.updatepriorityid);
            return updated ? node.key : null;
        }

        /// <summary>
        /// One row whose ChildNumber is the number of nodes under that node.
        /// </summary>
        public DataTable Is_Node_Parent(string key)
        {
            return Query("SELECT count(*) AS ChildNumber FROM coresitemapnode WHERE KeyParent = @p0", key);
        }

        /// <summary>
        /// Deletes the node; its key, or null when it fails.
        /// </summary>
        public string DeleteOne(string key)
        {
            return Execute("DELETE FROM coresitemapnode WHERE NodeKey = @p0", key) ? key : null;
        }

        public DataTable SelectAllFormatExcel()
        {
            DataTable table = Query(
                "SELECT n.Title AS \"Título\", n.Description AS \"Descripción\", p.Title AS \"Nodo Padre\", n.ImageUrl AS \"Icono\", " +
                "n.Roles AS \"Permisos\", n.Area AS \"Área\", n.Controller AS \"Controlador\", n.Action AS \"Acción\", " +
                "n.NodeOrder AS \"Orden\" " +
                "FROM coresitemapnode n " +
                "LEFT JOIN coresitemapnode p ON p.NodeKey = n.KeyParent " +
                "ORDER BY p.Title NULLS FIRST, n.NodeOrder, n.Title");
            if (table != null)
                table.TableName = "Mapa Sitio";
            return table;
        }

        private static string ParentOrNull(string keyParent)
        {
            return string.IsNullOrEmpty(keyParent) ? null : keyParent;
        }

        private static CoreSiteMapNode ToEntity(DataRow row)
        {
            return new CoreSiteMapNode
            {
                key = row["key"] as string,
                title = row["title"] as string,
                description = row["description"] as string,
                imageurl = row["imageurl"] as string,
                roles = row["roles"] as string,
                area = row["area"] as string,
                controller = row["controller"] as string,
                action = row["action"] as string,
                order = Convert.ToInt32(row["order"]),
                changefrequencyid = row["changefrequencyid"] as int?,
                updatepriorityid = row["updatepriorityid"] as int?,
                CreatedAt = row["CreatedAt"] as DateTime?
            };
        }
    }
}
