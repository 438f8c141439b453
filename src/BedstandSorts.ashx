<%@ WebHandler Language="C#" Class="Handler.BedstandSorts" %>
