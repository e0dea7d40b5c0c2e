<%@ Page language="c#" Inherits="SAV.WebDrive" AutoEventWireup="false" %>
<html>
	<head><title>WebDrive</title></head>
	<body>
		<form id="Form1" method="post" runat="server">
			<asp:Label id="Label1" runat="server">WebDrive</asp:Label><br>
			<asp:Label id="Label2" runat="server">Login</asp:Label>
			<asp:TextBox id="flogin" runat="server"></asp:TextBox><br>
			<asp:Label id="Label3" runat="server">Password</asp:Label>
			<asp:TextBox id="fpassword" runat="server" TextMode="Password"></asp:TextBox><br>
			<asp:Button id="Button1" runat="server" Text="Login"></asp:Button>
		</form>
	</body>
</html>
