<%@ Application Codebehind="Global.asax.cs" Inherits="RelatorioIntegracao.MvcApplication" Language="C#" %>
