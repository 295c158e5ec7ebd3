<%@ Application Codebehind="Global.asax.cs" Inherits="SiteSylaVex.MvcApplication" Language="C#" %>
