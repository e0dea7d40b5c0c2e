<%@ Page language="c#" Inherits="SAV.Logout" AutoEventWireup="false" %>
