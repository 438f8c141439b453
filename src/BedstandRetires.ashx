<%@ WebHandler Language="C#" Class="Handler.BedstandRetires" %>
