<%@ WebService Language="C#" Class="KPWeb.KPWebServices" %>
