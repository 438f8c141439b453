<%@ WebHandler Language="C#" Class="Handler.Chips" %>
