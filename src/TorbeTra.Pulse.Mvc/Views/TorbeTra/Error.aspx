<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>Error</title>
</head>
<body>
    <p><%: ViewData["Message"] %></p>
</body>
</html>
