<%@ WebHandler Language="C#" Class="Handler.CarRetires" %>
