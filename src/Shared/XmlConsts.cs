namespace Tallelio.Shared
{
    //variaveis de confirmação de provisionamento do ramal
    public class XmlConsts
	{
		public static readonly string XML_SIM = "sim";
		public static readonly string XML_NAO = "nao";
    }
}
