<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreatIndex.aspx.cs" Inherits="MELVALIN.CreatIndex" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>CreatIndex</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
