<%@ WebService Language="C#" Class="AMWebService.AgentService" %>
