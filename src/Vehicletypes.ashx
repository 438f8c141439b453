<%@ WebHandler Language="C#" Class="Handler.Vehicletypes" %>
