<%@ WebHandler Language="C#" Class="Handler.Roles" %>
