// Stand-in for the test database's data service (the maker's IntactDataService): tests are kept
// as files, one XML file per test (<id>.xml), in the folder named by the appSetting
// IntactDataFolder. It loads and stores tests; the query rules live in the viewer.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using IntactDataService.Parameters.Contracts;
using IntactDataService.Parameters.Contracts.Initialization;
using Microsoft.Win32;

namespace IntactDataService.Common
{
    public enum eTestRating
    {
        NotRated,
        Good,
        Bad,
        Doubt
    }

    public class UserInfo
    {
        public long TestId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class InternalInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Test
    {
        public Test()
        {
            UserInfos = new List<UserInfo>();
            InternalInfos = new List<InternalInfo>();
        }

        public long Id { get; set; }
        public eTestRating Rating { get; set; }
        public List<UserInfo> UserInfos { get; set; }
        public List<InternalInfo> InternalInfos { get; set; }
    }

    public interface IIntactDataServiceAdapter
    {
        IEnumerable<long> GetTestIds();
        Test LoadTest(long testId);
        void StoreTest(Test test);
    }

    public interface IIntactDataServiceAdapterFactory
    {
        IIntactDataServiceAdapter CreateAdapter();
    }

    public class IntactLocalDataServiceAdapterFactory : IIntactDataServiceAdapterFactory
    {
        public IntactLocalDataServiceAdapterFactory(eImageDataAccessMode imageDataAccessMode, string imageFolder)
        {
        }

        public IIntactDataServiceAdapter CreateAdapter()
        {
            return new FileDataServiceAdapter(ConfigurationManager.AppSettings["IntactDataFolder"]);
        }
    }

    /// <summary>
    /// Stands in for the data server; it is pointed at this machine's data folder.
    /// </summary>
    public class IntactRemoteDataServiceAdapterFactory : IIntactDataServiceAdapterFactory
    {
        public IIntactDataServiceAdapter CreateAdapter()
        {
            return new FileDataServiceAdapter(ConfigurationManager.AppSettings["IntactDataFolder"]);
        }
    }

    public class FileDataServiceAdapter : IIntactDataServiceAdapter
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Test));

        public FileDataServiceAdapter(string folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");
            Folder = folder;
        }

        private string Folder { get; set; }

        public IEnumerable<long> GetTestIds()
        {
            var ids = new List<long>();
            foreach (var file in Directory.GetFiles(Folder, "*.xml"))
            {
                long id;
                if (long.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                {
                    ids.Add(id);
                }
            }

            return ids;
        }

        public Test LoadTest(long testId)
        {
            using (var stream = File.OpenRead(Path.Combine(Folder, testId + ".xml")))
            {
                var test = (Test)Serializer.Deserialize(stream);
                test.Id = testId;
                return test;
            }
        }

        public void StoreTest(Test test)
        {
            using (var stream = File.Create(Path.Combine(Folder, test.Id + ".xml")))
            {
                Serializer.Serialize(stream, test);
            }
        }
    }
}

namespace IntactDataService.Parameters.Contracts.Initialization
{
    public enum eImageDataAccessMode
    {
        FileStream,
        DataLink
    }
}

namespace IntactDataService.Parameters.Contracts
{
    public interface IImageStoreParameters
    {
        bool UseFilestream { get; }
        string ImageFolder { get; }
    }
}

namespace IntactDataService.RegistryParameters
{
    /// <summary>
    /// Reads the image store of a database from the registry; throws where nothing is set.
    /// </summary>
    public class ImageStoreParameters : IImageStoreParameters
    {
        public ImageStoreParameters(string dbName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IntactDataService\" + dbName))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("No image store is configured for " + dbName);
                }

                UseFilestream = Convert.ToBoolean(key.GetValue("UseFilestream"));
                ImageFolder = (string)key.GetValue("ImageFolder");
            }
        }

        public bool UseFilestream { get; private set; }
        public string ImageFolder { get; private set; }
    }
}
