<?xml version="1.0"?>
<!-- A company message to the fields it gives; never the ID. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/Company">
    <Company>
      <xsl:copy-of select="@Name"/>
    </Company>
  </xsl:template>
</xsl:stylesheet>
