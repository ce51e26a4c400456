<%@ WebService Language="C#" Class="Allabex.Core.Services.Service" %>
