<%@ WebService Language="C#" Class="AMWebService.SystemService" %>
