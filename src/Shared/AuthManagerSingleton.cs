using System;
using Android.Content;
using System.Collections.Generic;
using Xamarin.Auth;

namespace Tallelio.Shared
{
	public class AuthManagerSingleton
	{
		//AccountStore provides a secure way of managing the OAuth access tokens. 
        //Do not store access tokens in writable memory, use an AccountStore. 

		AccountStore aStore;
		private static AuthManagerSingleton _instance;
		public static AuthManagerSingleton Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AuthManagerSingleton();
				}
					
				return _instance;
			}
		}

		//centralize the storage inside AccountStore account	
		//criar uma key para a entrada no AccountStore 

        //cria uma chave que identifica que eh um valor de acesso
		public string ACCOUNT_SERVICE_NAME = "Callazo";
		public string ACCOUNT_IP_KEY = "accessIPKey";
		public string ACCOUNT_PORT_KEY = "accessPORTKey";
		public string ACCOUNT_USERNAME_KEY = "usernameKey";
		public string ACCOUNT_PASSWORD_KEY = "passwordKey";
		public string ACCOUNT_IP_NAT = "ipNat";
		public string ACCOUNT_PORT_NAT = "portNat";

		public Context AppContext;

		AuthManagerSingleton() { }

		public void SaveAuthAccount(string ip, string port, 
		                            string ipNat, string portNat, 
		                            string usernameOrRamal, string password)
		{
			Dictionary<string, string> props = new Dictionary<string, string>();

			props.Add(ACCOUNT_IP_KEY, ip);
			props.Add(ACCOUNT_PORT_KEY, port);
			props.Add(ACCOUNT_USERNAME_KEY, usernameOrRamal); //ramal ao login da central
            props.Add(ACCOUNT_PASSWORD_KEY, password); 
			props.Add(ACCOUNT_IP_NAT, ipNat);
			props.Add(ACCOUNT_PORT_NAT, portNat);

			Account account = new Account(usernameOrRamal, props);
			//o service name serah a chave para pegar a lista de usuarios do AccountStore
			GetAccountStore().Save(account, ACCOUNT_SERVICE_NAME);
		}

		public void SaveAuthAccount(string ip, string port,
								string usernameOrRamal, string password)
		{
			Dictionary<string, string> props = new Dictionary<string, string>();

			props.Add(ACCOUNT_IP_KEY, ip);
			props.Add(ACCOUNT_PORT_KEY, port);
			props.Add(ACCOUNT_USERNAME_KEY, usernameOrRamal); //ramal ao login da central
			props.Add(ACCOUNT_PASSWORD_KEY, password);

			Account account = new Account(usernameOrRamal, props);
			//o service name serah a chave para pegar a lista de usuarios do AccountStore
			GetAccountStore().Save(account, ACCOUNT_SERVICE_NAME);
		}

		public void Logout()
		{
			AccountStore store = GetAccountStore();
			foreach(Account account in store.FindAccountsForService(ACCOUNT_SERVICE_NAME))
			{
				store.Delete(account, ACCOUNT_SERVICE_NAME);
			}
		}

		//retrieve an account from standard data store
        //gets the username or password of the specified account
        public string GetAuth(string account_type)
		{
            //encontra em todas as accounts
			foreach(var account in GetAccountStore().FindAccountsForService(ACCOUNT_SERVICE_NAME))
			{
                //se tiver a "chave" account_type (que pode ser username ou password), retorn o valor (login ou senha)
                if (account.Properties.ContainsKey(account_type))
					return account.Properties[account_type];
			}
			return null;
		}

		public bool IsConnected()
		{
			return GetAuth(ACCOUNT_USERNAME_KEY) != null;
		}

		Xamarin.Auth.AccountStore GetAccountStore()
		{
			return Xamarin.Auth.AccountStore.Create(AppContext); //a View que chama o accountstore e obtem o appcontext
		}

	}
}
