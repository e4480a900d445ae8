// Stand-in for the host program: it loads the plug-in by name, as the host does, and runs one
// operation given on the command line.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using nfsecomum;

namespace host
{
    public static class Programa
    {
        public static int Main(String[] args)
        {
            String pastaHost = AppDomain.CurrentDomain.BaseDirectory;
            IPluginSolucao plugin = (IPluginSolucao)Assembly.LoadFrom(Path.Combine(pastaHost, "plugin_tordanex.dll")).CreateInstance("plugins.plugin_tordanex");
            String producao = "", homologacao = "", resposta = "";
            plugin.RetornaURLs(ref producao, ref homologacao);
            Console.WriteLine("Produção: " + producao);
            Console.WriteLine("Homologação: " + homologacao);
            String operacao = args.Length > 0 ? args[0] : "";
            if ((operacao == "EnviarLoteRps" || operacao == "EnviarLoteRpsSincrono") && args.Length > 2)
            {
                BeltaroEnviarLoteRpsEnvio envio;
                using (StreamReader xml = new StreamReader(args[1]))
                {
                    envio = (BeltaroEnviarLoteRpsEnvio)new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio)).Deserialize(xml);
                }
                if (operacao == "EnviarLoteRps") plugin.BeltaroEnviarLoteRps(envio, args[2], null, ref resposta);
                else plugin.BeltaroEnviarLoteRpsSincrono(envio, args[2], null, 1, 0, ref resposta);
            }
            else if (operacao == "ConsultarLoteRps") plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio(), "", null, ref resposta);
            else if (operacao == "CancelarNfse") plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio(), "", null, ref resposta);
            else if (operacao == "ConsultarNfse") plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), "", null, ref resposta);
            else if (operacao == "ConsultarNfseRps") plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio(), "", null, ref resposta);
            else
            {
                Console.WriteLine("Uso: host.exe EnviarLoteRps|EnviarLoteRpsSincrono lote.xml pasta | ConsultarLoteRps|CancelarNfse|ConsultarNfse|ConsultarNfseRps");
                return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }
    }
}
