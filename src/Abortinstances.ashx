<%@ WebHandler Language="C#" Class="Handler.Abortinstances" %>
