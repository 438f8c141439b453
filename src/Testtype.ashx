<%@ WebHandler Language="C#" Class="Handler.Testtypes" %>
