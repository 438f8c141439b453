<%@ WebHandler Language="C#" Class="Handler.UpgradeInstances" %>
