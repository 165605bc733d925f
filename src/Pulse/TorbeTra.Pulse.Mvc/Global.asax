<%@ Application Inherits="TorbeTra.Pulse.Mvc.Services.MvcApplication" Language="C#" %>
