<%@ Page Language="C#" %>
<!DOCTYPE html>
<%-- The plainest working form of the ProGet web application, which is not part of this project. --%>
<html>
<head><title>ProGet</title></head>
<body>
  <h1>ProGet</h1>
  <p>Served by the ProGet Web Server for <%= HttpUtility.HtmlEncode(Request.Url.AbsolutePath) %>.</p>
</body>
</html>
