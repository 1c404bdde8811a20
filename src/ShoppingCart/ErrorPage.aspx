<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ErrorPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
    <a id="aLogo" runat="server" href="~/"><img id="imgLogo" runat="server" alt="Logo" /></a>
    <h1>Sorry, something went wrong.</h1>
    <p id="ErrorMessage" runat="server">An error occurred while processing your request.</p>
</body>
</html>
