<?xml version="1.0"?>
<!-- A person message to the fields it gives, its company child to CompanyID; never the ID. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/Person">
    <Person>
      <xsl:copy-of select="@Name"/>
      <xsl:if test="Company">
        <xsl:attribute name="CompanyID">
          <xsl:value-of select="Company/@ID"/>
        </xsl:attribute>
      </xsl:if>
    </Person>
  </xsl:template>
</xsl:stylesheet>
