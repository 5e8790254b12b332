<%@ Application Inherits="MIROLIX.Core.Web.WebSite.MvcApplication" Language="C#" %>
