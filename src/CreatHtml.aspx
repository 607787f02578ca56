<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreatHtml.aspx.cs" Inherits="MELVALIN.CreatHtml" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>CreatHtml</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
