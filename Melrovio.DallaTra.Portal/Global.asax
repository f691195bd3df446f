<%@ Application Inherits="Melrovio.DallaTra.Portal.WebApiApplication" Language="C#" %>
