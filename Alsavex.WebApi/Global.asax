<%@ Application Codebehind="Global.asax.cs" Inherits="Alsavex.WebApi.Global" Language="C#" %>
