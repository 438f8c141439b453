<%@ WebHandler Language="C#" Class="Handler.Flows" %>
