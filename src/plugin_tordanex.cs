/*
 * Writes a batch of service receipts to a fixed-width text file in a folder, and answers with an
 * XML success message. BeltaroEnviarLoteRps checks that the target path stays inside the folder
 * given as url. It then writes record 1 (a header with the provider registration and the date
 * range), one record 2 per receipt, and record 9 with totals. Registro2 sums its totals into
 * instance fields that Registro9 reads, so the records must be written in the order 1, 2, 9, and
 * one instance cannot write two files at once without mixing totals. The query and cancel
 * operations only return the answer from Rotinas.OperacaoNaoImplementada.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using nfsecomum;
using nfsetipos;

namespace plugins
{
    public class plugin_tordanex: IPluginSolucao
    {
        const string VERSAO = "v3 24/09/2021";

        /// <summary>
        /// Production and test both get the same fixed value, and BeltaroEnviarLoteRps treats its
        /// url argument as a folder path rather than an address.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "PASTA_COMPARTILHADA_NO_SERVIDOR";
            homologacao = "PASTA_COMPARTILHADA_NO_SERVIDOR";
        }
        // String alfa-numérica de tamanho tam, preenche espaços à direita se for menor.
        private String alfa(String valor, int tam)
        {
            if (valor == null) valor = ""; else valor = valor.Trim();
            // Null becomes all spaces, and trimming happens before measuring. For example,
            // alfa("AB", 4) gives "AB  " and alfa(" ABCDEF ", 3) gives "ABC".
            if (valor.Length > tam) return valor.Substring(0, tam); else return valor.PadRight(tam, ' ');
        }
        private String num(int valor, int tam)
        {
            // Goes through the string overload, so 42 with tam 5 gives "00042".
            return num(valor.ToString(), tam);
        }
        private String num(String valor, int tam)
        {
            if (valor == null) valor = ""; else valor = valor.Trim();
            // Truncation keeps the leftmost characters, so num("123456", 4) gives "1234", and null
            // gives tam zeros.
            if (valor.Length > tam) return valor.Substring(0, tam); else return valor.PadLeft(tam, '0');
        }
        private String data(DateTime valor)
        {
            return valor.ToString("ddMMyyyy");
        }
        private String valor(decimal valor)
        {
            // Formats 13 integer digits and 2 decimals, then strips whichever separator the
            // culture uses, giving 15 digits in cents. For example, 1234.5 becomes
            // "0000000001234.50" and then "000000000123450".
            return valor.ToString("0000000000000.00").Replace(".", "").Replace(",", "");
        }
        /*
         * REGISTRO 1 cabecalho
         */
        public void Registro1(StreamWriter arq, BeltaroEnviarLoteRpsEnvio envio)
        {
            // The period runs from the earliest to the latest emission date of the receipts.
            DateTime dataMin = DateTime.MaxValue;
            DateTime dataMax = DateTime.MinValue;
            // With an empty list, dataMin and dataMax keep their sentinel values, and the
            // ListaRps[0] access below fails before anything useful is written.
            foreach(tcDeclaracaoPrestacaoServico rps in envio.EnviarLoteRpsEnvio.LoteRps.ListaRps)
            {
                if (rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao < dataMin) dataMin = rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao;
                if (rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao > dataMax) dataMax = rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao;
            }
            arq.Write("1");
            arq.Write("003");
            // The header takes the municipal registration from the first receipt only, zero-padded
            // to 15 digits.
            arq.Write(num(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal, 15));
            // Only the date part is written, and the time of day is dropped.
            arq.Write(dataMin.ToString("yyyyMMdd"));
            arq.Write(dataMax.ToString("yyyyMMdd"));
            arq.WriteLine();
        }
        /*
         * REGISTRO 2 - dados do prestador e RPS emitidos
         */
        public void Registro2(StreamWriter arq, BeltaroEnviarLoteRpsEnvio envio)
        {
            int pos = 0;
            // Totals are reset here so that an instance reused for another batch does not carry
            // sums over.
            valorTotalServicos = valorTotalDeducoes = valorTotalIss = valorTotalCofins = valorTotalCsll = valorTotalInss = valorTotalIr = valorTotalPis = 0;
            foreach (tcDeclaracaoPrestacaoServico rps in envio.EnviarLoteRpsEnvio.LoteRps.ListaRps)
            {
                arq.Write("2");
                arq.Write(num(0, 15));
                // Each line gets the current local time, so lines written across a second boundary
                // carry different stamps.
                arq.Write(DateTime.Now.ToString("yyyyMMddHHmmss"));
                arq.Write(alfa("", 8));
                arq.Write("0"); // NF avulsa
                arq.Write(alfa(rps.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie, 5));
                arq.Write(num(rps.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero, 15));
                arq.Write(rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyyMMdd"));
                arq.Write(num(rps.InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal, 15));
                arq.Write("2"); // cpf/cnpj
                arq.Write(num(rps.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item, 14));
                // When the provider data is missing, the blanks still fill 115 columns, so every
                // later field keeps its position.
                if (envio.ComplementoLote != null && envio.ComplementoLote.DadosPrestador != null) arq.Write(alfa(envio.ComplementoLote.DadosPrestador.RazaoSocial, 115)); else arq.Write(alfa("", 115));
                if (envio.ComplementoLote != null && envio.ComplementoLote.DadosPrestador != null && envio.ComplementoLote.DadosPrestador.Endereco != null)
                {
                    tcEndereco e = envio.ComplementoLote.DadosPrestador.Endereco;
                    // The literal is 3 characters, which matches the 3 spaces written for this
                    // field in the blank branch.
                    arq.Write("Rua"); // tipo logradouro
                    arq.Write(alfa(e.Endereco, 100));
                    arq.Write(alfa(e.Numero, 10));
                    arq.Write(alfa(e.Complemento, 60));
                    arq.Write(alfa(e.Bairro, 72));
                    arq.Write(alfa(envio.ComplementoLote.NomeMunicipioPrestador, 50));
                    arq.Write(alfa(e.Uf, 2));
                    arq.Write(num(e.Cep, 8));
                    if (envio.ComplementoLote.DadosPrestador.Contato != null) arq.Write(alfa(envio.ComplementoLote.DadosPrestador.Contato.Email, 80)); else arq.Write(alfa("", 80));
                }
                else
                {
                    // The blank branch mirrors the filled one field by field:
                    // 3+100+10+60+72+50+2+8+80 = 385 columns.
                    arq.Write(alfa("", 3));
                    arq.Write(alfa("", 100));
                    arq.Write(alfa("", 10));
                    arq.Write(alfa("", 60));
                    arq.Write(alfa("", 72));
                    arq.Write(alfa("", 50));
                    arq.Write(alfa("", 2));
                    arq.Write(num(0, 8));
                    arq.Write(alfa("", 80));
                }
                // Only the value 1 maps to "1", and any other value, including 2, writes "0".
                arq.Write(rps.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional == 1 ? "1" : "0");
                switch (rps.InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS)
                {
                    case 3:
                        if (envio.ComplementoLote != null && envio.ComplementoLote.DadosPrestador != null && envio.ComplementoLote.DadosPrestador.Endereco != null)
                        {
                            if (rps.InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio != envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio) arq.Write("F"); else arq.Write("I");
                        }
                        else arq.Write("I");
                        break;
                    case 6:
                        arq.Write("J");
                        break;
                    default:
                        arq.Write("T");
                        break;
                }

                arq.Write(alfa("", 8));
                arq.Write(num(0, 15));
                arq.Write(alfa("", 8));
                tcValoresDeclaracaoServico valores = rps.InfDeclaracaoPrestacaoServico.Servico.Valores;
                arq.Write(valor(valores.ValorServicos));
                // Totals are summed into instance fields that Registro9 reads. Registro2 must
                // therefore run before Registro9, and it sets them back to zero for each file.
                valorTotalServicos += valores.ValorServicos;
                arq.Write(valor(valores.ValorDeducoes));
                valorTotalDeducoes += valores.ValorDeducoes;
                // Dots are removed before padding, so "14.01" becomes "1401" and then "00001401".
                arq.Write(num(rps.InfDeclaracaoPrestacaoServico.Servico.ItemListaServico.Replace(".", ""), 8));
                // The CNAE code is written only when the configuration lookup for this provider
                // returns something other than "nao". It has no padding, so its width depends on
                // the stored value.
                String complementoCNAE = Funcoes.FunGenericas.BuscaComplementosConfigurador(rps.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item, "codigoCNAE");
                if(!complementoCNAE.Equals("nao"))
                {
                    arq.Write(rps.InfDeclaracaoPrestacaoServico.Servico.CodigoCnae);
                }
                // The rate is divided by 100 and shown with four decimals, without the separator.
                // A rate of 5 gives 0.05, then "0.0500", then "00500", and a rate of 2.5 gives
                // "00250".
                arq.Write((valores.Aliquota / 100).ToString("0.0000").Replace(".", "").Replace(",", "")); // resultado da division eh em decimal, o string automatico acrescenta ",00"
                arq.Write(valor(valores.ValorIss));
                valorTotalIss += valores.ValorIss;
                // The credit field is always written as zero.
                arq.Write(valor(0));
                arq.Write(rps.InfDeclaracaoPrestacaoServico.Servico.IssRetido == 1 ? "1" : "0");
                tcDadosTomador tomador = rps.InfDeclaracaoPrestacaoServico.Tomador;
                // Only a CNPJ choice maps to "2", and every other identification type writes "1".
                arq.Write(tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.CNPJ ? "2" : "1");
                arq.Write(num(tomador.IdentificacaoTomador.CpfCnpj.Item, 14));
                arq.Write(num(tomador.IdentificacaoTomador.InscricaoMunicipal, 15));
                // ComplementoRps is matched to the receipt by position. If the array is null or
                // shorter than the receipt list, this field gets zeros.
                if (envio.ComplementoRps != null && envio.ComplementoRps.Length > pos) arq.Write(num(envio.ComplementoRps[pos].InscricaoEstadualTomador, 15)); else arq.Write(num(0, 15));
                arq.Write(alfa(tomador.RazaoSocial, 115));
                if (tomador.Endereco != null)
                {
                    tcEndereco e = tomador.Endereco;
                    arq.Write("Rua"); // tipo logradouro
                    arq.Write(alfa(e.Endereco, 100));
                    arq.Write(alfa(e.Numero, 10));
                    arq.Write(alfa(e.Complemento, 60));
                    arq.Write(alfa(e.Bairro, 72));
                    if (envio.ComplementoRps != null && envio.ComplementoRps.Length > pos) arq.Write(alfa(envio.ComplementoRps[pos].NomeMunicipioTomador, 50)); else arq.Write(alfa("", 50));
                    arq.Write(alfa(e.Uf, 2));
                    arq.Write(num(e.Cep, 8));
                    if (tomador.Contato != null) arq.Write(alfa(tomador.Contato.Email, 80)); else arq.Write(alfa("", 80));
                }
                else
                {
                    arq.Write(alfa("", 3));
                    arq.Write(alfa("", 100));
                    arq.Write(alfa("", 10));
                    arq.Write(alfa("", 60));
                    arq.Write(alfa("", 72));
                    arq.Write(alfa("", 50));
                    arq.Write(alfa("", 2));
                    arq.Write(num(0, 8));
                    arq.Write(alfa("", 80));
                }
                arq.Write(valor(valores.ValorCofins));
                valorTotalCofins += valores.ValorCofins;
                arq.Write(valor(valores.ValorCsll));
                valorTotalCsll += valores.ValorCsll;
                arq.Write(valor(valores.ValorInss));
                valorTotalInss += valores.ValorInss;
                arq.Write(valor(valores.ValorIr));
                valorTotalIr += valores.ValorIr;
                arq.Write(valor(valores.ValorPis));
                valorTotalPis += valores.ValorPis;
                arq.Write(valor(valores.DescontoIncondicionado));
                arq.Write(valor(valores.DescontoCondicionado));
                arq.Write(valor(valores.OutrasRetencoes));
                // The description is written as is, with no padding or truncation, so the line
                // length varies with it.
                arq.Write(rps.InfDeclaracaoPrestacaoServico.Servico.Discriminacao);
                arq.WriteLine();
                // Keeps the index into ComplementoRps in step with the receipt being written.
                pos++;
            }
        }
        /*
         * REGISTRO 9 - totalizadores
         */
        private decimal valorTotalServicos = 0;
        private decimal valorTotalDeducoes = 0;
        private decimal valorTotalIss = 0;
        /// <summary>
        /// Nothing in the class adds to this total or resets it, so record 9 always shows zero
        /// credits.
        /// </summary>
        private decimal valorTotalCreditos = 0;
        private decimal valorTotalCofins = 0;
        private decimal valorTotalCsll = 0;
        private decimal valorTotalInss = 0;
        private decimal valorTotalIr = 0;
        private decimal valorTotalPis = 0;
        /// <summary>
        /// The count comes from the declared QuantidadeRps and is not counted from the list. The
        /// "000" format gives at least three digits and more for values over 999.
        /// </summary>
        public void Registro9(StreamWriter arq, BeltaroEnviarLoteRpsEnvio envio)
        {
            arq.Write("9");
            arq.Write(envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps.ToString("000"));
            arq.Write(valor(valorTotalServicos));
            arq.Write(valor(valorTotalDeducoes));
            arq.Write(valor(valorTotalIss));
            arq.Write(valor(valorTotalCreditos));
            arq.Write(valor(valorTotalCofins));
            arq.Write(valor(valorTotalCsll));
            arq.Write(valor(valorTotalInss));
            arq.Write(valor(valorTotalIr));
            arq.Write(valor(valorTotalPis));
            arq.WriteLine();
        }
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            String arquivo = envio.Arquivo;


           // A name with no dot anywhere gets ".txt", so "lote123" becomes "lote123.txt".
           if (!arquivo.Contains("."))
            {
                arquivo += ".txt";
            }

            // The base folder is resolved to a full path with a trailing separator. The target
            // must start with it, compared without regard to case, so a name such as "..\x" that
            // resolves outside the folder throws before any file is created.
            String pastaBase = Path.GetFullPath(url + Path.DirectorySeparatorChar);
            // The trailing separator keeps a sibling folder that shares a prefix, such as "pasta2"
            // next to "pasta", from passing the check.
            if (!pastaBase.EndsWith(Path.DirectorySeparatorChar.ToString())) pastaBase += Path.DirectorySeparatorChar;
            String caminhoCompleto = Path.GetFullPath(url + Path.DirectorySeparatorChar + arquivo);
            if (!caminhoCompleto.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nome de arquivo inválido: " + arquivo);
            }

            // The file is created or overwritten, and the three record types must be written in
            // the order 1, 2, 9. It is closed even when a record throws.
            StreamWriter arq = new StreamWriter(caminhoCompleto);
            try
            {
                Registro1(arq, envio);
                Registro2(arq, envio);
                Registro9(arq, envio);
            }
            finally
            {
                arq.Close();
            }
            // The success answer is built only after all three records were written. Exceptions
            // reach the caller with no answer set, and the message shows url and the file name as
            // given, not the resolved path.
            resposta = "<EnviarLoteRpsResposta>" +
                       "<ListaMensagemRetorno>" +
                       "<MensagemRetorno>" +
                       "<Codigo>00</Codigo>" +
                       "<Mensagem>Arquivo " + url + Path.DirectorySeparatorChar + arquivo + " gerado com sucesso</Mensagem>" +
                       "</MensagemRetorno>" +
                       "</ListaMensagemRetorno>" +
                       "</EnviarLoteRpsResposta>";
        }
        /// <summary>
        /// The retry count and interval play no part here, so the synchronous call behaves exactly
        /// like BeltaroEnviarLoteRps.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, int tentativas, int intervalo, ref String resposta)
        {
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
        }
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            // This and the following operations fill resposta with the answer from
            // Rotinas.OperacaoNaoImplementada for the named operation.
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarLoteRps");
        }
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("CancelarNfse");
        }
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfse");
        }
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseRps");
        }
    }
}
