<%@ WebHandler Language="C#" CodeBehind="Function.ashx.cs" Class="MELVALIN.Function" %>
