<%@ WebService Language="C#" Class="VelviTia.functions" %>
