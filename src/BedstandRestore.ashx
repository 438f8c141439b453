<%@ WebHandler Language="C#" Class="Handler.BedstandRestores" %>
