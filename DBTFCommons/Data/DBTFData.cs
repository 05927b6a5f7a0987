using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace DBTFCommons.Data
{
    /// <summary>
    /// String per la connessione
    /// </summary>
    [Serializable]
    [DataContract]
    [System.Diagnostics.DebuggerStepThrough]
    public class ConnectionData
    {
        /// <summary>
        /// Stringa di connessione
        /// </summary>
        [DataMember]
        public string StringConnection { get; set; }

        /// <summary>
        /// Ambito di ricerca
        /// </summary>
        [DataMember]
        public SearchScope Scope { get; set; }

    }

    /// <summary>
    /// Opzioni ed elementi di connessione
    /// </summary>
    [Serializable]
    [DataContract]
    public class ConnectionOptions
    {
        /// <summary>
        /// Impostare a true se si desidera la possibilità di visualizzare database diversi
        /// </summary>
        [DataMember]
        public bool SwowInitialCatalog { get; set; }

        /// <summary>
        /// Impostare a true se si desidera la possibilità di utilizzare specificare autenticazione di sistema:
        /// UserName e Password saranno ignorati
        /// </summary>
        [DataMember]
        public bool ShowWindowsAuthentication { get; set; }

        /// <summary>
        /// Proprietà User Name del form di connessione
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        
        /// <summary>
        /// Proprietà Password del form di connessione
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Proprietà Server del form di connessione
        /// </summary>
        [DataMember]
        public string DataSource { get; set; }

        /// <summary>
        /// Proprietà Database del form di connessione
        /// </summary>
        [DataMember]
        public string InitialCatalog { get; set; }

        /// <summary>
        /// Utilizzare autenticazione di Windows
        /// </summary>
        [DataMember]
        public bool WindowsAuthentication { get; set; }

        /// <summary>
        /// Stringa di connessione da utilizzare per la connesione e/o per comporre la stringa di connesione.
        /// Il valore di questa proprietà può essere utilizzato per inizilaizzare le proprietà DataSource, InitialCatalog,
        /// UserName e Password; viceversa esse possono essere utilizzate per valorizzare la connessione.
        /// Può essere utile impostare manualmente alcuni parametri come Timeout, eccetera.
        /// </summary>
        [DataMember]
        public string StringConnection { get; set; }
        
        /// <summary>
        /// Tipo del provider da utilizzare per la connessione. Per esempio System.Data.SqlClient.
        /// </summary>
        [DataMember]
        public string ProviderName { get; set; }

        /// <summary>
        /// Eventuale errore
        /// </summary>
        [DataMember]
        public string Error { get; set; }

        /// <summary>
        /// Descrizione del provider per la connessione
        /// </summary>
        [DataMember]
        public string Description { get; set; }

    }

    /// <summary>
    /// Elementi scrivibili di tabella/stored procedure
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldData: IComparable<FieldData>, IEquatable<FieldData>
    {
        /// <summary>
        /// Nome del campo
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Valore del campo
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Da utilizzare a piacere
        /// </summary>
        [DataMember]
        public bool Selected { get; set; }

        /// <summary>
        /// Da utilizzare a piacere (espressione regolare di sostituzione).
        /// </summary>
        [DataMember]
        public string ReplaceEx { get; set; }                  

        #region IComparable<FieldData> Members

        /// <summary>
        /// Sorts by name ignoring case, so "ID" and "id" compare as equal here. A null other throws
        /// a NullReferenceException instead of sorting first.
        /// </summary>
        public int CompareTo(FieldData other)
        {
            return string.Compare(Name, other.Name, true);
        }

        #endregion

        #region IEquatable<FieldData> Members

        /// <summary>
        /// Equality uses only Name and is case-sensitive, which differs from CompareTo: "ID" and
        /// "id" are unequal yet compare as 0. Value, Selected and ReplaceEx are ignored, so
        /// List.Contains and IndexOf treat two fields with the same name as equal whatever their
        /// values. A null other throws.
        /// </summary>
        public bool Equals(FieldData other)
        {
            return (Name == other.Name);
        }

        #endregion
    }

    /// <summary>
    /// Oggetto generico
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(TableResult))]
    [KnownType(typeof(ProcResult))]
    public class ObjectResult
    {
        /// <summary>
        /// Schema di appartenenza
        /// </summary>
        [DataMember]
        public string Schema { get; set; }

        /// <summary>
        /// Nome dell'oggetto
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Da utilizzare a piacere nella ricerca guidata
        /// </summary>
        [DataMember]
        public bool Selected { get; set; }
    }

    /// <summary>
    /// Oggetto table o viste
    /// </summary>
    [Serializable]
    [DataContract]
    public class TableResult : ObjectResult
    {
        /// <summary>
        /// Every list starts empty and the setters below never store null, so the getters and
        /// helpers can enumerate these lists without null checks.
        /// </summary>
        private List<FieldData> _TextFieldsList = new List<FieldData>();
        private List<FieldData> _AllFieldsList = new List<FieldData>();
        private List<FieldData> _KeysList = new List<FieldData>();

        /// <summary>
        /// Main constructor
        /// </summary>
        public TableResult()
        {

        }
        /// <summary>
        /// Main constructor
        /// </summary>
        public TableResult(IEnumerable<FieldData> text, IEnumerable<FieldData> keys, IEnumerable<FieldData> all)
        {
            //Loads the text fields
            foreach (FieldData fd in text)
            {
                // Only text fields whose Selected flag is set are kept, and each copy has Selected
                // reset to false. The caller's selection therefore chooses which columns are
                // included but is not carried over into this result. ReplaceEx is not copied.
                if (fd.Selected)
                    _TextFieldsList.Add(new FieldData() { Name = fd.Name, Value = fd.Value, Selected = false });
            }
            //Loads the keys
            foreach (FieldData fd in keys)
            {
                // Keys and all-fields are copied in full, without filtering, taking only Name and
                // Value. A copy is made so that later SetValue calls never change the caller's
                // FieldData instances.
                _KeysList.Add(new FieldData { Name = fd.Name, Value = fd.Value });
            }
            //Loads all fields
            foreach (FieldData fd in all)
            {
                _AllFieldsList.Add(new FieldData { Name = fd.Name, Value = fd.Value });
            }
        }

        /// <summary>
        /// Array di elementi testuali dell'oggetto.
        /// Questa propriet? permette di effettuare la serializzazione Wcf.
        /// </summary>
        [DataMember]
        public FieldData[] TextFields
        {
            // Returns a fresh array on every call. Changing an element's properties affects the
            // stored field, but replacing or adding array entries leaves this object unchanged.
            get
            {
                return _TextFieldsList.ToArray();
            }
            set
            {
                // A null array, as sent by a peer that omitted the member, is stored as an empty
                // list. The array's FieldData references are shared and not copied.
                if (value != null)
                    _TextFieldsList= new List<FieldData>(value);
                else
                    _TextFieldsList = new List<FieldData>();
            }
        }

        /// <summary>
        /// Array di chiavi primarie dell'oggetto
        /// Questa propriet? permette di effettuare la serializzazione Wcf.
        /// </summary>
        [DataMember]
        public FieldData[] KeyFields
        {
            get
            {
                // Returns a new array each time, the same way as TextFields.
                return _KeysList.ToArray();
            }
            set
            {
                // A null value becomes an empty list so that GetField, SetValue and QueryFields
                // never meet null.
                if (value != null)
                    _KeysList = new List<FieldData>(value);
                else
                    _KeysList = new List<FieldData>();
            }
        }

        /// <summary>
        /// Array di tutti i campi dell'oggetto
        /// Questa propriet? permette di effettuare la serializzazione Wcf.
        /// </summary>
        [DataMember]
        public FieldData[] AllFields
        {
            get
            {
                // Returns a new array each time. No helper in this class reads the all-fields
                // list.
                return _AllFieldsList.ToArray();
            }
            set
            {
                // A null value becomes an empty list, as in the other setters.
                if (value != null)
                    _AllFieldsList = new List<FieldData>(value);
                else
                    _AllFieldsList = new List<FieldData>();
            }
        }

        /// <summary>
        /// Stringa dei campi per comporre query
        /// </summary>
        public string QueryFields
        {
            get
            {
                // Builds a comma-separated column list with the text fields first and the keys
                // after them, and no spaces. For example, text {A, B} and key {Id} give "A,B,Id".
                // With no fields at all the result is "". A name found in both lists appears
                // twice.
                string fields = "";
                string separator = "";
                // separator is empty before the first name and "," after it, which keeps a leading
                // comma out of the result.
                foreach (FieldData fd in _TextFieldsList)
                {
                    fields += separator + fd.Name;
                    separator = ",";
                }
                foreach (FieldData fd in _KeysList)
                {
                    fields += separator + fd.Name;
                    separator = ",";
                }

                return fields;
            }
        }

        /// <summary>
        /// Numero di selezioni da utilizzare a piacere
        /// </summary>
        public int SelectedCount
        {
            get
            {
                int count = 0;
                // Counts only the text fields that are selected. The constructor clears Selected
                // on every copy, so this is 0 until the caller sets some fields.
                foreach (FieldData fd in _TextFieldsList)
                {
                    if (fd.Selected) 
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Restituisce un campo in base al nome. Il campo restituito ? valido se esiste all'interno della lista dei campi di testo o delle chiavi.
        /// </summary>
        /// <param name="name">Nome del campo da cercare</param>
        /// <returns>Il campo se esiste, null in caso contrario</returns>
        public FieldData GetField(string name)
        {
            // Text fields are searched before keys, and names are matched ignoring case. If a name
            // is in both lists, the text field is returned. A null name matches only a field whose
            // Name is null.
            foreach (FieldData fd in _TextFieldsList)
            {
                if (string.Compare(fd.Name, name, true) == 0)
                {
                    return fd;
                }
            }
            foreach (FieldData fd in _KeysList)
            {
                if (string.Compare(fd.Name, name, true) == 0)
                {
                    return fd;
                }
            }
            return null;
        }

        /// <summary>
        /// Imposta un nuovo valore per un campo
        /// </summary>
        /// <param name="name">Nome del campo</param>
        /// <param name="value">Valore</param>
        public void SetValue(string name, string value)
        {
            // Unlike GetField, this method does not stop after the text fields. A name present in
            // both lists gets the value in both places. In each list only the first
            // case-insensitive match is updated. An unknown name does nothing and reports no
            // error.
            foreach (FieldData fd in _TextFieldsList)
            {
                if (string.Compare(fd.Name, name, true) == 0)
                {
                    fd.Value = value;
                    break;
                }
            }
            foreach (FieldData fd in _KeysList)
            {
                if (string.Compare(fd.Name, name, true) == 0)
                {
                    fd.Value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Rappresentazione di stringa
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Format: "Schema.Name(key:value,...): text:value, ...". Keys are separated by "," and
            // text fields by ", ". For example, "dbo.T(Id:5): Note:abc".
            string text = Schema + "." + Name + "(";
            string separator = "";
            foreach (FieldData fd in _KeysList)
            {
                text += separator + fd.Name + ":" + fd.Value;
                separator = ",";
            }
            text += "): ";
            separator = "";
            foreach (FieldData fd in _TextFieldsList)
            {
                text += separator + fd.Name + ":" + fd.Value;
                separator = ", ";
            }
            return text;
        }
    }

    /// <summary>
    /// Individua la posizione di apice e chiusura di una procedura o una vista
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProcMatch
    {
        /// <summary>
        /// Posizione dell'apice
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// Posizione della chiusura
        /// </summary>
        [DataMember]
        public int Length { get; set; }

        /// <summary>
        /// Da utilizzare a piacere
        /// </summary>
        [DataMember]
        public bool Selected { get; set; }

        /// <summary>
        /// Da utilizzare nella ricerca guidata
        /// </summary>
        [DataMember]
        public string ReplaceEx { get; set; }

        /// <summary>
        /// Rappresentazione testuale
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces "(Index: Length)". For example, Index 10 and Length 4 give "(10: 4)".
            return "(" + Index.ToString() + ": " + Length.ToString() +")";
        }        
    }

    /// <summary>
    /// Procedura obsoleta, trigger, funzione, stored procedure, eccetera
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProcResult: ObjectResult
    {
        /// <summary>
        /// Starts empty, and the Matches setter never stores null, so MatchCount and AddMatch
        /// always have a list to work on.
        /// </summary>
        List<ProcMatch> _Matches = new List<ProcMatch>();

        /// <summary>
        /// Tipo di oggetto
        /// </summary>
        [DataMember]
        public CodeType CodeType { get; set; }

        /// <summary>
        /// Testo integrale dell'oggetto
        /// </summary>
        [DataMember]
        public string ProcedureCode { get; set; }

        /// <summary>
        /// Elenco delle corrispondenze
        /// </summary>
        [DataMember]
        public ProcMatch[] Matches
        {
            get
            {
                // Returns a new array each time. Use AddMatch to add items; adding to the returned
                // array does not change this object.
                return _Matches.ToArray();
            }
            set
            {
                // A null array becomes an empty list, so MatchCount returns 0 and never throws.
                if (value != null)
                    _Matches = new List<ProcMatch>(value);
                else
                    _Matches = new List<ProcMatch>();
            }
        }

        /// <summary>
        /// Numero di corrispondenze trovate
        /// </summary>
        public int MatchCount
        {
            get
            {
                return _Matches.Count;
            }
        }

        /// <summary>
        /// Numero di corrispondenze selezionabili allinterno dell'oggetto per effettuare ricerche guidate. Le selezioni devono essere effettuate manualmente.
        /// </summary>
        public int SelectedCount 
        {
            get
            {
                int count = 0;
                // This loop goes through the Matches property, so every read first copies the list
                // into an array.
                foreach (ProcMatch pm in Matches)
                {
                    if (pm.Selected) 
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Aggiunge una corrispondenza a questo oggetto
        /// </summary>
        /// <param name="pm"></param>
        public void AddMatch(ProcMatch pm)
        {
            // Appends pm without checking it. Null and duplicates are both stored, and both count
            // in MatchCount.
            _Matches.Add(pm);
        }


        /// <summary>
        /// Rappresentazione testuale di questo oggetto
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Schema + "." + Name;
        }

    }

}
