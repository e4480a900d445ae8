/*
 * Runs plugin_tordanex through IPluginSolucao and checks the fixed-width text file it writes. Each
 * test deserializes lote.xml, passes it to the plugin with a new temporary folder as the url
 * argument, and reads back the file the plugin writes there. Envia ties these steps together: it
 * first checks that the reply names the file's full path, then returns the lines. Assertions pin
 * fields by column offset and length, so a change to one field's width moves every later offset.
 * The other operations are only checked for an error reply that names each of them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using plugins;
using Xunit;

namespace testes
{
    public class plugin_tordanex_testes
    {
        /// <summary>
        /// The expected reply text is built with the platform's separator, so the full-path check
        /// matches on any operating system.
        /// </summary>
        static readonly char sep = Path.DirectorySeparatorChar;
        /// <summary>
        /// The whole expected last line: a four-character lead and nine 15-digit zero-padded
        /// fields, 4 + 9 × 15 = 139 characters; three tests compare against it.
        /// </summary>
        const String registro9 = "9002" + "000000000125050" + "000000000010000" + "000000000005753" + "000000000000000" +
            "000000000003000" + "000000000000000" + "000000000000000" + "000000000000000" + "000000000000650";

        /// <summary>
        /// Reads from the test binaries' folder, not the current directory, so it still finds
        /// lote.xml while a test has moved the current directory; each call returns a new object,
        /// so one test's edits never reach another.
        /// </summary>
        static BeltaroEnviarLoteRpsEnvio Lote()
        {
            using (StreamReader xml = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lote.xml")))
            {
                return (BeltaroEnviarLoteRpsEnvio)new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio)).Deserialize(xml);
            }
        }

        /// <summary>
        /// A GUID in "N" format gives each call its own empty folder, so the file checks never see
        /// a file from another test; the folder is not deleted afterwards.
        /// </summary>
        static String NovaPasta()
        {
            String pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        static String[] Envia(IPluginSolucao plugin, BeltaroEnviarLoteRpsEnvio envio, String pasta)
        {
            String resposta = null;
            plugin.BeltaroEnviarLoteRps(envio, pasta, null, ref resposta);
            // A name with no dot gets ".txt" added, and a name with a dot is kept, so "lote1.rem"
            // stays "lote1.rem".
            String nome = envio.Arquivo.Contains(".") ? envio.Arquivo : envio.Arquivo + ".txt";
            Assert.Contains("<Mensagem>Arquivo " + pasta + sep + nome + " gerado com sucesso</Mensagem>", resposta);
            return File.ReadAllLines(Path.Combine(pasta, nome));
        }

        [Fact]
        public void EnviarLoteRps_grava_registros_1_2_2_9()
        {
            String[] linhas = Envia(new plugin_tordanex(), Lote(), NovaPasta());

            // One header, one line for each of the lot's two receipts, and one closing line.
            Assert.Equal(4, linhas.Length);
            // The whole header is 4 + 15 + 8 + 8 = 35 characters.
            Assert.Equal("1003" + "000000000012345" + "20210901" + "20210910", linhas[0]);
            // 15 + 8 + 15 + 1 + 14 = 53 characters starting at column 44, so the next field starts
            // at 97.
            Assert.Equal("000000000000101" + "20210901" + "000000000012345" + "2" + "11222333000181", linhas[1].Substring(44, 53));
            // The name field is padded with spaces to 115 characters, hence the TrimEnd.
            Assert.Equal("Prestadora de Servicos Exemplo Ltda", linhas[1].Substring(97, 115).TrimEnd());
            // Column 598, the second character of this pair, is the one the exigibilidade test
            // varies.
            Assert.Equal("1T", linhas[1].Substring(597, 2));
            Assert.Equal("1F", linhas[2].Substring(597, 2));
            // 15 + 15 + 8 + 7 + 5 + 15 = 65 characters; the 8-digit field sits at 630 + 30 = 660,
            // followed by the 7-digit "6201501".
            Assert.Equal("000000000100000" + "000000000010000" + "00000107" + "6201501" + "00500" + "000000000004500", linhas[1].Substring(630, 65));
            // 1 + 14 + 15 + 15 = 45 characters; the second receipt's 11-digit number is
            // zero-padded to 14 after its "1".
            Assert.Equal("2" + "44555666000172" + "000000000000678" + "000009012345678", linhas[1].Substring(711, 45));
            Assert.Equal("1" + "00012345678909", linhas[2].Substring(711, 15));
            // The blank address block of the second taker keeps the same width as the first's.
            Assert.Equal("Suporte tecnico em informatica", linhas[1].Substring(1376));
            // Substring without a length takes the rest of the line, so the description must end
            // the line with no padding after it.
            Assert.Equal("Manutencao de sistema", linhas[2].Substring(1376));
            Assert.Equal(registro9, linhas[3]);
        }

        [Fact]
        public void EnviarLoteRps_nome_do_arquivo()
        {
            String pasta = NovaPasta();
            BeltaroEnviarLoteRpsEnvio envio = Lote();
            envio.Arquivo = "lote1.rem";
            Assert.Equal(4, Envia(new plugin_tordanex(), envio, pasta).Length);
            // Checks that a name which already has an extension does not get a second one.
            Assert.False(File.Exists(Path.Combine(pasta, "lote1.rem.txt")));

            String dentro = Path.Combine(pasta, "dentro");
            Directory.CreateDirectory(dentro);
            // The path climbs out of "dentro" into its parent folder; the plugin must refuse it
            // with exactly ArgumentException, since Assert.Throws does not accept derived types.
            envio.Arquivo = ".." + sep + "fora.txt";
            String resposta = null;
            Assert.Throws<ArgumentException>(() => new plugin_tordanex().BeltaroEnviarLoteRps(envio, dentro, null, ref resposta));
            Assert.False(File.Exists(Path.Combine(pasta, "fora.txt")));

            // A send that fails on a receipt without a taker leaves the file free for the corrected resend.
            envio = Lote();
            // With no taker on the second receipt, the send throws partway through; the resend
            // into the same folder must then succeed and yield exactly four lines.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador = null;
            Assert.Throws<NullReferenceException>(() => new plugin_tordanex().BeltaroEnviarLoteRps(envio, pasta, null, ref resposta));
            Assert.Equal(4, Envia(new plugin_tordanex(), Lote(), pasta).Length);
        }

        [Fact]
        public void EnviarLoteRps_cnae_fora_quando_configurador_diz_nao()
        {
            String pasta = NovaPasta(), atual = Directory.GetCurrentDirectory();
            // The key is the provider's CNPJ that appears in the detail line at column 73, and the
            // stub configurator reads this file from the current directory.
            File.WriteAllText(Path.Combine(pasta, "configurador.txt"), "11222333000181;codigoCNAE;nao\n");
            Directory.SetCurrentDirectory(pasta);
            try
            {
                // Traced: without the setting, the 13 characters from 660 would be "00000107" +
                // "620150"; with "nao", "00500" follows the 8-digit field directly, so the 7-digit
                // CNAE field is dropped and later fields move 7 columns left.
                Assert.Equal("00000107" + "00500", Envia(new plugin_tordanex(), Lote(), pasta)[1].Substring(660, 13));
            }
            finally
            {
                // The current directory belongs to the whole process, so it is restored even when
                // the assertion fails.
                Directory.SetCurrentDirectory(atual);
            }
        }

        [Fact]
        public void EnviarLoteRps_exigibilidade()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote();
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = 6;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio = 4102000;
            String[] linhas = Envia(new plugin_tordanex(), envio, NovaPasta());
            // Exigibilidade 6 on the first receipt turns its column 598 to 'J', and the second
            // receipt's municipality code gives 'I'.
            Assert.Equal('J', linhas[1][598]);
            Assert.Equal('I', linhas[2][598]);

            // Also shows that the plugin accepts a lot whose ComplementoLote is null.
            envio.ComplementoLote = null;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio = 4106902;
            Assert.Equal('I', Envia(new plugin_tordanex(), envio, NovaPasta())[2][598]);
        }

        [Fact]
        public void EnviarLoteRps_dois_lotes_no_mesmo_plugin_totalizam_cada_arquivo()
        {
            plugin_tordanex plugin = new plugin_tordanex();
            Envia(plugin, Lote(), NovaPasta());
            // A second send through the same instance must produce the same totals, so sums from
            // the first file must not carry into the next.
            Assert.Equal(registro9, Envia(plugin, Lote(), NovaPasta())[3]);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_grava_o_arquivo_e_responde()
        {
            String pasta = NovaPasta(), resposta = null;
            // Passes 3 attempts and an interval of 10, yet still expects the same file and reply
            // as the plain send.
            new plugin_tordanex().BeltaroEnviarLoteRpsSincrono(Lote(), pasta, null, 3, 10, ref resposta);
            Assert.Contains("<Mensagem>Arquivo " + pasta + sep + "lote1.txt gerado com sucesso</Mensagem>", resposta);
            Assert.Equal(registro9, File.ReadAllLines(Path.Combine(pasta, "lote1.txt"))[3]);
        }

        [Fact]
        public void Operacoes_recusadas_nomeiam_a_propria_operacao()
        {
            IPluginSolucao plugin = new plugin_tordanex();
            String consultarLote = null, cancelar = null, consultarNfse = null, consultarNfseRps = null;
            plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio(), "", null, ref consultarLote);
            plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio(), "", null, ref cancelar);
            plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), "", null, ref consultarNfse);
            plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio(), "", null, ref consultarNfseRps);
            // The checks stop at "não", so only the operation's name and the wording before it are
            // pinned.
            Assert.Contains("Operação ConsultarLoteRps não", consultarLote);
            Assert.Contains("Operação CancelarNfse não", cancelar);
            Assert.Contains("Operação ConsultarNfse não", consultarNfse);
            Assert.Contains("Operação ConsultarNfseRps não", consultarNfseRps);
        }
    }
}
