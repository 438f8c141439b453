<%@ WebHandler Language="C#" Class="Handler.Cars" %>
