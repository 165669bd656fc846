<?xml version="1.0"?>
<!-- A person's fields to the message shape, its company as a child. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/Person">
    <Person ID="{@ID}" Name="{@Name}">
      <xsl:if test="@CompanyID != ''">
        <Company ID="{@CompanyID}"/>
      </xsl:if>
    </Person>
  </xsl:template>
</xsl:stylesheet>
