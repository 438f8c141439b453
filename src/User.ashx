<%@ WebHandler Language="C#" Class="Handler.Users" %>
