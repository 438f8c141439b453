<%@ WebHandler Language="C#" Class="Handler.Logins" %>
