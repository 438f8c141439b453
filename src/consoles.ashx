<%@ WebHandler Language="C#" Class="Handler.Consoles" %>
