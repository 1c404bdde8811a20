<%@ Application Language="C#" Inherits="MyAccount.Global" %>
