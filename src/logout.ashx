<%@ WebHandler Language="C#" Class="Handler.Logout" %>
