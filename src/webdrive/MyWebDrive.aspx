<%@ Page language="c#" Inherits="SAV.MyWebDrive" AutoEventWireup="false" %>
<html>
	<head><title>MyWebDrive</title></head>
	<body>
		<p><%= CurentUserConfig["Login"] %> : <%= GetStringRights() %></p>
		<% GenLine(); %>
		<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
			<input id="File1" type="file" runat="server">
			<asp:Button id="Button1" runat="server" Text="Upload" OnClick="UploadFile"></asp:Button>
		</form>
		<a href="Logout.aspx">Logout</a>
	</body>
</html>
