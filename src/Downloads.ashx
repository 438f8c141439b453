<%@ WebHandler Language="C#" Class="Handler.Downloads" %>
