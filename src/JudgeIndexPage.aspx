<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeIndexPage.aspx.cs" Inherits="MELVALIN.JudgeIndexPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>JudgeIndexPage</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
