<%@ Page language="c#" Inherits="SAV.delete" AutoEventWireup="false" %>
