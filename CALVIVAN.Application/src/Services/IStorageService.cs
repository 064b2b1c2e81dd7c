namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Interface of the service used for reading/writing some data from/into the storage.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Saves the value into.
        /// </summary>
        /// <param name="key">The key used to locate the entity</param>
        /// <param name="value">The entity to save into storage</param>
        void SetValue(string key, object value);

        /// <summary>
        /// Gets a value from storage.
        /// </summary>
        /// <typeparam name="T">Expected type of the entity in the storage</typeparam>
        /// <param name="key">The key used to locate the entity</param>
        /// <param name="remove">If you want ensure that the entry is not in the store, you can specify the entry key to be removed.</param>
        /// <returns>
        /// Entity in the storage if it exists or default(T) if it's not.
        /// </returns>
        T GetValue<T>(string key, bool remove);

        /// <summary>
        /// Determines whether storage contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        bool ContainsKey(string key);
    }
}
