// Stand-in for the host program's library nfsecomum: only what the plug-in calls.
using System;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, int tentativas, int intervalo, ref String resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
    }

    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public ComplementoLote ComplementoLote;
        public ComplementoRps[] ComplementoRps;
        public String Arquivo;
    }

    public class ComplementoLote
    {
        public DadosPrestador DadosPrestador;
        public String NomeMunicipioPrestador;
    }

    public class DadosPrestador
    {
        public String RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class ComplementoRps
    {
        public String InscricaoEstadualTomador;
        public String NomeMunicipioTomador;
    }

    public class BeltaroConsultarLoteRpsEnvio { }
    public class BeltaroCancelarNfseEnvio { }
    public class BeltaroConsultarNfseEnvio { }
    public class BeltaroConsultarNfseRpsEnvio { }

    public static class Rotinas
    {
        public static String OperacaoNaoImplementada(String operacao)
        {
            return "<" + operacao + "Resposta>" +
                   "<ListaMensagemRetorno>" +
                   "<MensagemRetorno>" +
                   "<Codigo>99</Codigo>" +
                   "<Mensagem>Operação " + operacao + " não implementada</Mensagem>" +
                   "</MensagemRetorno>" +
                   "</ListaMensagemRetorno>" +
                   "</" + operacao + "Resposta>";
        }
    }
}
