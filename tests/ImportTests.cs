using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Unimicro.Tests
{
    public class ImportTests : ProgramTest
    {
        /// <summary>
        /// The customer and the two articles get keys. ValueOf elements later in the same file then
        /// put the id and numbers created for those keys into the order's head and rows.
        /// </summary>
        private const string SalesOrder = @"<Root>
  <Customer key='customer'><Name>Kari Nordmann</Name></Customer>
  <Article action='create' key='A-1'><Name>Kaffe</Name></Article>
  <Article action='create' key='A-2'><Name>Te</Name></Article>
  <SalesOrder key='order'>
    <Head><kundenr><ValueOf key='customer'/></kundenr></Head>
    <Row><varenr><ValueOf key='A-1'/></varenr><antall>2</antall></Row>
    <Row><varenr><ValueOf key='A-2'/></varenr><antall>1</antall></Row>
  </SalesOrder>
</Root>";

        [Fact]
        public void CustomerIsCreatedWithEmailAddressAndPhone()
        {
            // The Execute inserts a name first, so the customer is id 1 but its name is id 2. The
            // asserts below then show that e-mail, address and phone hang on the name id, not the
            // customer id.
            Assert.Equal(0, Import(@"<Root><Execute><Sql>INSERT INTO names (name) VALUES ('Ola')</Sql></Execute>
                <Customer><Name>Kari</Name><Email default='true'>kari@example.com<description>Work</description></Email>
                <Address IsPost='true'><Adr1>Storgata 1</Adr1><Zip>0155</Zip><City>Oslo</City></Address>
                <Phone><Number>22 00 00 00</Number></Phone></Customer></Root>"));

            Assert.Equal("1 2 Kari", Query("SELECT id || ' ' || name_id || ' ' || name AS v FROM customers"));
            Assert.Equal("2 kari@example.com Work 1", Query("SELECT name_id || ' ' || email || ' ' || description || ' ' || is_default AS v FROM emails"));
            Assert.Equal("2 Storgata 1 0155 Oslo 1 0", Query("SELECT name_id || ' ' || adr1 || ' ' || pcode || ' ' || city || ' ' || is_post || ' ' || is_delivery AS v FROM addresses"));
            Assert.Equal("2 22 00 00 00", Query("SELECT name_id || ' ' || number AS v FROM phones"));
        }

        [Fact]
        public void ArticleIsCreatedThenUpdatedWithTypedValues()
        {
            // Stock typed as System.Int32 is written as 007 but expected back as 12 after the
            // update. This shows typed values are parsed before they are stored.
            Assert.Equal(0, Import("<Root><Article action='create' key='A-1'><Name>Kaffe</Name><Stock type='System.Int32'>007</Stock></Article></Root>"));
            Assert.Equal(0, Import("<Root><Article action='update' key='A-1'><Price type='System.Decimal'>49.90</Price><Stock type='System.Int32'>012</Stock></Article></Root>"));

            // A count of 1 shows that action='update' changes the existing article rather than
            // making a new one. Name=Kaffe from the create is kept.
            Assert.Equal("1", Query("SELECT count(*) AS v FROM articles"));
            Assert.Equal("Name=Kaffe Price=49.90 Stock=12", Query("SELECT group_concat(name || '=' || value, ' ') AS v FROM (SELECT * FROM article_properties WHERE number = 'A-1' ORDER BY name)"));
        }

        [Fact]
        public void SalesOrderTakesItsValuesFromEarlierElementsAndEachImportGetsTheNextNumber()
        {
            Assert.Equal(0, Import(SalesOrder));
            Assert.Contains("Imported order.xml: 1", Logged);
            // The second import of the same file gets order number 2.
            Assert.Equal(0, Import(SalesOrder));
            Assert.Contains("Imported order.xml: 2", Logged);

            Assert.Equal("0 kundenr 2|1 varenr 3|1 antall 2|2 varenr 4|2 antall 1",
                Query("SELECT group_concat(row || ' ' || field || ' ' || value, '|') AS v FROM sales_order_values WHERE order_number = 2"));
        }

        [Fact]
        public void PurchaseOrderOnlyIsReportedAsSuchEvenAfterAnotherFilesSalesOrder()
        {
            File.WriteAllText("sales.xml", SalesOrder);
            File.WriteAllText("purchase.xml", "<Root><PurchaseOrder><Head><leverandor>7</leverandor></Head><Row><varenr>A-1</varenr></Row></PurchaseOrder></Root>");

            // Both files go through one run. The purchase file must still log "purchase orders
            // created only", not the sales order number that the file before it produced.
            Assert.Equal(0, Run("import", "sales.xml", "purchase.xml"));

            Assert.Contains("Imported sales.xml: 1", Logged);
            Assert.Contains("Imported purchase.xml: purchase orders created only", Logged);
            // Head values are stored as row 0 and the first Row as row 1.
            Assert.Equal("0 leverandor 7|1 varenr A-1", Query("SELECT group_concat(row || ' ' || field || ' ' || value, '|') AS v FROM purchase_order_values"));
        }

        [Fact]
        public void ExecuteFillsArgumentsAndSavedKeysWithQuotesDoubled()
        {
            // {title} comes from the Execute's title child, {valueOf:who} from SaveKey, and
            // {valueOf:c} from the customer's key. A single quote in the result shows the quote in
            // O'Brien was doubled inside the SQL literal.
            Assert.Equal(0, Import(@"<Root><SaveKey key='who' value=""O'Brien""/><Customer key='c'><Name>x</Name></Customer>
                <Execute><Sql>UPDATE customers SET name = '{title} {valueOf:who}' WHERE id = {valueOf:c}</Sql><title>Mr</title></Execute></Root>"));

            Assert.Equal("Mr O'Brien", Query("SELECT name AS v FROM customers"));
        }

        [Fact]
        public void XsltTransformsTheOrderWithSelectAgainstUnimicro()
        {
            // unimicro:Select runs SQL through the urn:unimicro extension and returns column N, so
            // 6 * 7 gives 42. The Article's key comes from Sku, here A-9.
            File.WriteAllText("order.xslt", @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:unimicro='urn:unimicro'>
  <xsl:template match='/WebOrder'><Root><Article action='create' key='{Sku}'>
    <Answer><xsl:value-of select=""unimicro:Select('SELECT 6 * 7 AS N', 'N', 'none')""/></Answer>
  </Article></Root></xsl:template>
</xsl:stylesheet>");
            // Adds the Xslt setting right after ServiceUrl in the copied settings.
            EditSettings(settings => settings.Element("ServiceUrl").AddAfterSelf(new XElement("Xslt", "order.xslt")));

            Assert.Equal(0, Import("<WebOrder><Sku>A-9</Sku></WebOrder>"));

            Assert.Equal("A-9 Answer 42", Query("SELECT number || ' ' || name || ' ' || value AS v FROM article_properties"));
        }

        /// <summary>
        /// Each case gives a faulty order and a fragment of the message the import must log while
        /// exiting with 1.
        /// </summary>
        [Theory]
        [InlineData("<Order/>", "Could not find root element 'Root'")]
        [InlineData("<Root><Invoice/></Root>", "Unknown element: 'Invoice'")]
        [InlineData("<Root><Customer action='update' number='1'/></Root>", "Update of Customer is not supported.")]
        [InlineData("<Root><Article action='update' key='A-404'/></Root>", "Article with number 'A-404' not found")]
        [InlineData("<Root><SalesOrder><Head><kundenr><ValueOf key='nobody'/></kundenr></Head></SalesOrder></Root>", "Could not find key 'nobody'")]
        [InlineData("<Root><SalesOrder><Row/></SalesOrder></Root>", "Could not find element 'Head' in 'SalesOrder'")]
        [InlineData("<Root><Execute><Sql>DELETE FROM customers WHERE id = {id}</Sql></Execute></Root>", "Invalid SQL statement parameter: id")]
        [InlineData("<Root><Execute>DELETE FROM nowhere</Execute></Root>", "SQL statement was not successful.")]
        public void FaultyOrderFailsTheImport(string orderXml, string error)
        {
            Assert.Equal(1, Import(orderXml));

            Assert.Contains(error, Logged);
        }

        [Fact]
        public void FailedLoginFailsTheImport()
        {
            EditSettings(settings => settings.Element("Unimicro").Element("Password").Value = string.Empty);

            Assert.Equal(1, Import(SalesOrder));

            Assert.Contains("import failed: Login failed", Logged);
        }
    }
}
