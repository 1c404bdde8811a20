<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.AddToLibrary" %>
