<%@ Page language="c#" Inherits="SAV.DLFile" AutoEventWireup="false" %>
