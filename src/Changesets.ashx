<%@ WebHandler Language="C#" Class="Handler.Changesets" %>
