using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tallelio.Shared
{
	//DAL: Data access layer
	//representa o dao generico que as DALs do app devem estender
	/* Classe utilizada para excluir as informacoes da base e para atualizar as informacoes. */

	public abstract class GenericDAL<T>
	{
		public abstract string DB_FILE_NAME { get; }

		private List<T> _items;

		public List<T> Items
		{
			get
			{
				if (_items == null)
					_items = LoadAll();
				return _items;
			}
		}

        public void Remove(T c)
        {
            if (Items.Contains(c))
            {
                Items.Remove(c);
                Commit();
            }
        }

		public virtual void Save(T i)
		{
			//if the object is not in the collection, add it and save it
			if (!Items.Contains(i))
			{
				Items.Add(i);
				Commit();
			}
			else
			{
				//if it is already on the collection, just update it
				int index = Items.IndexOf(i);
				Items.Remove(i);
				Items.Insert(index, i);
				Commit();
			}
		}

		public void SaveAll(List<T> items)
		{
			foreach (var item in items)
				Save(item);
		}

		protected List<T> LoadAll()
		{
			string jsonString = "";
			try
			{
				jsonString = FileManager.LoadJson(DB_FILE_NAME);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			if (jsonString == null || jsonString.Length == 0)
				return new List<T>();
			return JsonConvert.DeserializeObject<List<T>>(jsonString);
		}


        public void Commit()
        {
            string data = JsonConvert.SerializeObject(new List<T>(Items));
            try
            {
                FileManager.SaveJson(DB_FILE_NAME, data);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void Clear()
        {
            try
            {
                Items.Clear();
                FileManager.SaveJson(DB_FILE_NAME, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

		public virtual void ClearNotListed(List<T> items)
		{
			//removes from collection all items not in the collection items
			for(int i = 0; i < Items.Count; i ++)
			{
				T item = Items[i];
				if(!items.Contains(item))
				{
					Items.Remove(item);
					i--;
				}
			}
			Commit();
		}

		public void ClearBuffer()
		{
			_items = null;
		}
	}
}
