<%@ WebHandler Language="C#" Class="Handler.ConsoleChips" %>
