<%@ WebHandler Language="C#" Class="Handler.Startups" %>
