<%@ WebHandler Language="C#" Class="Handler.Accountpwds" %>
