<%@ WebHandler Language="C#" Class="Handler.Flowstepsnames" %>
