/*
 * Resolves Firebase Storage handles for a named bucket. GetReference builds on GetStorage, which
 * sets the default app's database URL before it returns the bucket's storage instance.
 */
using System;
using Firebase;
using Firebase.Storage;
using UnityEngine;

namespace Elvanex.Launcher
{
    public static class BuildCloudStorage
    {
        public static FirebaseStorage GetStorage(string bucket)
        {
            FirebaseApp.DefaultInstance.Options.DatabaseUrl = new Uri("https://app-database.example/");
            return FirebaseStorage.GetInstance($@"gs://{bucket}");
        }

        public static StorageReference GetReference(string bucket, string file)
        {
            var storage = GetStorage(bucket);
            return storage.RootReference.Child(file);
        }
    }
}
