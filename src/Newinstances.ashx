<%@ WebHandler Language="C#" Class="Handler.Newinstances" %>
