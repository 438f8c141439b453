<%@ WebHandler Language="C#" Class="Handler.Organizations" %>
