<%@ Application Inherits="TorbeTra.Pulse.Mvc.MvcApplication" Language="C#" %>
