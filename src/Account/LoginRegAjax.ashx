<%@ WebHandler Language="C#" CodeBehind="LoginRegAjax.ashx.cs" Class="MELVALIN.LoginRegAjax" %>
