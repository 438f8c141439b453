<%@ WebHandler Language="C#" Class="Handler.Bedstands" %>
