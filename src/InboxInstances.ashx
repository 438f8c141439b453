<%@ WebHandler Language="C#" Class="Handler.InboxInstances" %>
