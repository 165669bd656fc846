<?xml version="1.0"?>
<!-- A company's fields to the message shape. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/Company">
    <Company ID="{@ID}" Name="{@Name}"/>
  </xsl:template>
</xsl:stylesheet>
