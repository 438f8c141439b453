<%@ WebHandler Language="C#" Class="Handler.Workshops" %>
