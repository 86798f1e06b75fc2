<%@ Application Inherits="Pelnevik.Web.MvcApplication" Language="C#" %>
