<%@ WebHandler Language="C#" Class="Handler.Traces" %>
