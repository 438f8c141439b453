<%@ WebHandler Language="C#" Class="Handler.Session" %>
