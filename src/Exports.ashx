<%@ WebHandler Language="C#" Class="Handler.Exports" %>
