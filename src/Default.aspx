<%@ Page Language="C#" AutoEventWireup="true" Inherits="VelviTia.Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Contacto</title>
    <script type="text/javascript">
        function AlertaGeneral(mensaje) { alert(mensaje); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <input type="text" id="txtNombre" runat="server" placeholder="Nombre" />
        <input type="text" id="txtEmail" runat="server" placeholder="Email" />
        <textarea id="txtMensaje" runat="server" placeholder="Mensaje"></textarea>
        <asp:Button ID="btnMensaje" runat="server" Text="Enviar" OnClick="btnMensaje_Click" />
        <asp:Label ID="lblError" runat="server" />
    </form>
</body>
</html>
