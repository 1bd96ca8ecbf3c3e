using WSModule.Adapters;

namespace WSModule.Factories
{
	 /// <summary>
    /// Interfejs fabryki obiektów dostępu do usług DMS 
    /// </summary>
    public interface IDmsFactory
    {
		/// <summary>
		/// Zwróć obiekt dostępu do usług synchronizatora
		/// </summary>
		 IDmsSynchronizerAccess CreateDmsSynchronizerAccess(int token);
	}
}
