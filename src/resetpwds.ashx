<%@ WebHandler Language="C#" Class="Handler.Resetpwds" %>
