<%@ WebHandler Language="C#" Class="Handler.Flowversions" %>
