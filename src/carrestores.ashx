<%@ WebHandler Language="C#" Class="Handler.CarRestores" %>
