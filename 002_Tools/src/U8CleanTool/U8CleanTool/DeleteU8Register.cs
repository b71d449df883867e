/*
 * Removes leftover registry keys and values under HKEY_LOCAL_MACHINE and prints each removal to
 * the console. Most deletions go through DeleteregisterByString. It opens a parent key for
 * writing, checks that the child exists and then deletes the child's whole subtree, so a missing
 * key is skipped without error and most cleanups can run again harmlessly. Most cleanups run once
 * under SOFTWARE and again under SOFTWARE\Wow6432Node. DeleteRasRegister instead picks one path
 * set from the processor address width that Detect3264 reads over WMI, and deletes only when a
 * marker value reads "0". No state is kept between calls; each registry method reopens the keys it
 * needs.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration.Install;

namespace UFIDA.U8.U8CleanTool
{
    /// <summary>
    /// Has no fields, so every instance behaves the same and the public methods can be called on a
    /// fresh instance in any order.
    /// </summary>
    public class DeleteU8Register
    {
        /// <summary>
        /// Deletes named subtrees directly under SOFTWARE and under SOFTWARE\Wow6432Node. Each of
        /// the four names is passed to DeleteregisterByString, so a name absent from one root is
        /// skipped. On a 32-bit system the Wow6432Node root does not exist, OpenSubKey returns null
        /// and the second block removes nothing.
        /// </summary>
        public void DeleteU8softRegister()
        {
        	// Paths here are relative to HKEY_LOCAL_MACHINE, because DeleteregisterByString opens
        	// them from Registry.LocalMachine.
        	string regU8_x86 = "SOFTWARE";
            // The doubled backslash is C# escaping; the runtime path is SOFTWARE\Wow6432Node,
            // where Windows keeps 32-bit application settings on a 64-bit system.
            string regU8_x64 = "SOFTWARE\\Wow6432Node";
            if(regU8_x86 != null)
            {
            // The whole subtree goes, including every nested key and value, because the helper
            // uses DeleteSubKeyTree rather than DeleteSubKey.
            DeleteregisterByString(regU8_x86, "Selsaro");
            // Non-ASCII key names are passed as .NET Unicode strings straight to the registry API,
            // so no encoding step is needed.
            DeleteregisterByString(regU8_x86, "用友软件股份有限公司");
            DeleteregisterByString(regU8_x86, "用友软件");
            DeleteregisterByString(regU8_x86, "UFMOM");
            }
            if (regU8_x64 != null)
            {
            DeleteregisterByString(regU8_x64, "Selsaro");
            DeleteregisterByString(regU8_x64, "用友软件股份有限公司");
            DeleteregisterByString(regU8_x64, "用友软件");
            DeleteregisterByString(regU8_x64, "UFMOM");
            }
            else
            {
               System.Console.WriteLine("没装U8,找不到注册表项 HKEY_LOCAL_MACHINE\\SOFTWARE\\Selsaro\\WF\\");
            }
        }
        /// <summary>
        /// Removes uninstall entries, one key per product-code GUID, from the Uninstall list in the
        /// native view and then in the Wow6432Node view. The same GUID list is applied to both
        /// roots. A code registered in only one view is deleted there and skipped in the other,
        /// because DeleteregisterByString checks that the key exists before deleting.
        /// </summary>
        public void DeleteU8SetupRegister()
        {
            // The path is written in mixed case as SoftWare. Registry key names are not
            // case-sensitive, so this opens the same key as SOFTWARE.
            string regSetup_x86 = "SoftWare\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string regSetup_x64 = "SoftWare\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            if (regSetup_x86 != null)
            {
                // Each call removes the GUID key with every value under it. Windows builds its
                // installed-programs list from these Uninstall keys, so the removed entry no
                // longer appears there.
                DeleteregisterByString(regSetup_x86,"{D7B0234F-310C-4726-85B9-61031C4C73A4}");
                DeleteregisterByString(regSetup_x86,"{0751C3CE-1E84-467D-A813-7E1DDD324257}");
                DeleteregisterByString(regSetup_x86, "{17CD9938-1F6E-4FF6-A76A-94E36FC6227D}");
                DeleteregisterByString(regSetup_x86,"{AC576ECD-146A-41D6-A064-D8E99C812AF2}");
                DeleteregisterByString(regSetup_x86,"{9026D6CF-B212-4B8C-BA9A-89AF89EDB567}");
                DeleteregisterByString(regSetup_x86,"{A84D5358-62E8-4BE0-BB81-9805ED4AC259}");
                DeleteregisterByString(regSetup_x86,"{AC2C5FB1-A354-44D1-8A5B-9974457A3B86}");
                DeleteregisterByString(regSetup_x86,"{7998801B-FB44-4D11-8BA7-8616089111F6}");
                DeleteregisterByString(regSetup_x86,"{D7712341-C48F-1979-0609-B461A3712151}");
                DeleteregisterByString(regSetup_x86,"{9FA58927-FE90-4B3A-9967-6CDF0A9CB890}");
                DeleteregisterByString(regSetup_x86,"{419C8B7E-26A8-47DD-A08C-BB7E0CAD9713}");
                DeleteregisterByString(regSetup_x86,"{6086EE4B-36BC-4EA6-B41B-F5BB7A155195}");
                DeleteregisterByString(regSetup_x86,"{0C73BC19-015A-4077-AE93-962DD7E76119}");
                DeleteregisterByString(regSetup_x86,"{AC6650CD-67D9-4EEF-B6FA-CF51505194D2}");
            }

            // This block mirrors the one above for the 32-bit view. Keep both GUID lists identical
            // when adding or removing a code, or one view keeps a stale entry.
            if(regSetup_x64 != null)
            {
                DeleteregisterByString(regSetup_x64,"{D7B0234F-310C-4726-85B9-61031C4C73A4}");
                DeleteregisterByString(regSetup_x64,"{0751C3CE-1E84-467D-A813-7E1DDD324257}");
                DeleteregisterByString(regSetup_x64, "{17CD9938-1F6E-4FF6-A76A-94E36FC6227D}");
                DeleteregisterByString(regSetup_x64,"{AC576ECD-146A-41D6-A064-D8E99C812AF2}");
                DeleteregisterByString(regSetup_x64,"{9026D6CF-B212-4B8C-BA9A-89AF89EDB567}");
                DeleteregisterByString(regSetup_x64,"{A84D5358-62E8-4BE0-BB81-9805ED4AC259}");
                DeleteregisterByString(regSetup_x64,"{AC2C5FB1-A354-44D1-8A5B-9974457A3B86}");
                DeleteregisterByString(regSetup_x64,"{7998801B-FB44-4D11-8BA7-8616089111F6}");
                DeleteregisterByString(regSetup_x64,"{D7712341-C48F-1979-0609-B461A3712151}");
                DeleteregisterByString(regSetup_x64,"{9FA58927-FE90-4B3A-9967-6CDF0A9CB890}");
                DeleteregisterByString(regSetup_x64,"{419C8B7E-26A8-47DD-A08C-BB7E0CAD9713}");
                DeleteregisterByString(regSetup_x64,"{6086EE4B-36BC-4EA6-B41B-F5BB7A155195}");
                DeleteregisterByString(regSetup_x64,"{0C73BC19-015A-4077-AE93-962DD7E76119}");
                DeleteregisterByString(regSetup_x64,"{AC6650CD-67D9-4EEF-B6FA-CF51505194D2}");
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteU8SetupRegister with a much longer list of product
        /// codes. Each GUID key under the Uninstall list is removed in the native view, then the
        /// whole list is repeated for the Wow6432Node view. Calls are independent, so a missing
        /// code does not stop the rest. An exception raised while opening a parent key for writing
        /// leaves the method, and the codes after it are not processed.
        /// </summary>
        public void DeleteU8MSIRegister()
        {
            string regMsiU8soft_x86 = "SoftWare\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string regMsiU8soft_x64 = "SoftWare\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            if(regMsiU8soft_x86 != null)
            {
            	// Each line is independent. Reordering the list changes only the order of the
            	// console messages, not which keys are removed.
            	DeleteregisterByString(regMsiU8soft_x86, "{03FC4463-C12B-40B8-A4D0-FB1654987C14}");
                DeleteregisterByString(regMsiU8soft_x86, "{096E3A78-5313-4FC5-8B3C-63E8EA599362}");
                DeleteregisterByString(regMsiU8soft_x86, "{0A6D4ADE-5188-4A59-9681-4BFF25E950F9}");
                DeleteregisterByString(regMsiU8soft_x86, "{0BA270DB-876E-4B4E-A0FC-89BE7CBFC623}");
                DeleteregisterByString(regMsiU8soft_x86, "{0EC7C9B6-61A0-43B5-B174-8DC6511BD2F7}");
                DeleteregisterByString(regMsiU8soft_x86, "{0EE3EEAC-D612-4B72-8795-CAE90510878A}");
                DeleteregisterByString(regMsiU8soft_x86, "{0FAC7C1F-FAF9-4EA6-8CC6-87F1DC30E72F}");
                DeleteregisterByString(regMsiU8soft_x86, "{0FFB5988-4B88-4B14-9030-4BB3FF0C1F2F}");
                DeleteregisterByString(regMsiU8soft_x86, "{17A6ADEB-7CAC-440A-AC71-122D66E10132}");
                DeleteregisterByString(regMsiU8soft_x86, "{2166C7C8-B032-4A45-8C47-88ED6270BC5F}");
                DeleteregisterByString(regMsiU8soft_x86, "{21B42064-DDA6-4231-A31E-5E3732D1744D}");
                DeleteregisterByString(regMsiU8soft_x86, "{224DF229-95E5-4927-9DBE-D48320D1F05E}");
                DeleteregisterByString(regMsiU8soft_x86, "{28AFDE6B-54E6-4D5D-8407-26126267722A}");
                DeleteregisterByString(regMsiU8soft_x86, "{28B6C62A-D9DD-4352-80D2-C258F86F85F3}");
                DeleteregisterByString(regMsiU8soft_x86, "{29935392-23EB-4FC7-AC8A-308D7101B133}");
                DeleteregisterByString(regMsiU8soft_x86, "{2C29F6CF-2AC1-46A6-875D-D9FEDAA00770}");
                DeleteregisterByString(regMsiU8soft_x86, "{2FF13841-EB92-4A67-849A-872FC4847F4A}");
                DeleteregisterByString(regMsiU8soft_x86, "{3FD62FE5-F4B9-4C69-BC11-EC9531A69A41}");
                DeleteregisterByString(regMsiU8soft_x86, "{402D419C-1AC3-42CA-8484-311C0BBBF7CC}");
                DeleteregisterByString(regMsiU8soft_x86, "{434FD333-A5E4-4A4E-BA45-A72EEECC8A4C}");
                DeleteregisterByString(regMsiU8soft_x86, "{44D5956A-868C-4FBD-8C04-9C70A7AAF39A}");
                DeleteregisterByString(regMsiU8soft_x86, "{4644C0A7-90C0-468F-BFEB-3B6C352D0C9D}");
                DeleteregisterByString(regMsiU8soft_x86, "{47D6FBCA-D9AD-4D4A-B6D8-AA16FBB6676E}");
                DeleteregisterByString(regMsiU8soft_x86, "{4EAB69F1-1A21-4690-82AD-AAF6B4653E36}");
                DeleteregisterByString(regMsiU8soft_x86, "{4EB76A0F-9902-4FF6-9D21-2B6C881FF706}");
                DeleteregisterByString(regMsiU8soft_x86, "{4F546DF9-E985-4C3A-A8E7-98BCE3D65A5D}");
                DeleteregisterByString(regMsiU8soft_x86, "{501E0D28-2182-4B44-BCF2-DB3757ECFAF4}");
                DeleteregisterByString(regMsiU8soft_x86, "{56106E75-31E9-4C12-BA0E-6C791FF65418}");
                DeleteregisterByString(regMsiU8soft_x86, "{582E19C0-23C4-44A7-8772-F0C613297C16}");
                DeleteregisterByString(regMsiU8soft_x86, "{5C1C45AF-75A5-43C1-8768-06DC3D7F1B46}");
                DeleteregisterByString(regMsiU8soft_x86, "{63C31F73-6488-4784-99F2-C9FE2E77222E}");
                DeleteregisterByString(regMsiU8soft_x86, "{69B07330-FFD4-46C9-A8E4-7D4AF78DA495}");
                DeleteregisterByString(regMsiU8soft_x86, "{6BF16486-4C92-4E21-8103-67FCA1CB12A6}");
                DeleteregisterByString(regMsiU8soft_x86, "{6D0C9977-C0B5-4CE7-BE42-C1CFD7DB42D7}");
                DeleteregisterByString(regMsiU8soft_x86, "{7303FF34-69E0-473E-817B-C27728E77073}");
                DeleteregisterByString(regMsiU8soft_x86, "{7DED3042-9870-4504-95CB-7E1396A12DD5}");
                DeleteregisterByString(regMsiU8soft_x86, "{7EE78EC5-5F48-4A6B-A949-8AE165ADD06E}");
                DeleteregisterByString(regMsiU8soft_x86, "{8641ACF9-EEC4-4ED0-96ED-F1F651EBC401}");
                DeleteregisterByString(regMsiU8soft_x86, "{865041D6-C60F-46A3-948F-B6AFEEB1D347}");
                DeleteregisterByString(regMsiU8soft_x86, "{87D8570F-5D85-430A-97F5-1721592B14D5}");
                DeleteregisterByString(regMsiU8soft_x86, "{8EC2754D-4735-4379-B979-DB6E1F1AB8FB}");
                DeleteregisterByString(regMsiU8soft_x86, "{93D5982C-37FC-47DF-AD0A-16B3B05D6A97}");
                DeleteregisterByString(regMsiU8soft_x86, "{9BDE162C-7BCD-4722-B879-F4B6B7CF79B8}");
                DeleteregisterByString(regMsiU8soft_x86, "{9ED67696-FCF0-4E8B-9BCD-975D86A4104D}");
                DeleteregisterByString(regMsiU8soft_x86, "{A33E5DFC-4075-454B-807D-10A63EE5E0A7}");
                DeleteregisterByString(regMsiU8soft_x86, "{A9304A69-3AB7-4FC1-9C37-6D797E94213E}");
                DeleteregisterByString(regMsiU8soft_x86, "{ADB273B6-59CC-4A51-83A3-C69A0249ABDE}");
                DeleteregisterByString(regMsiU8soft_x86, "{B2D6C198-095C-4A26-9840-98836AF70F23}");
                DeleteregisterByString(regMsiU8soft_x86, "{B3470B1E-54CC-4DAB-AD77-881A1617037E}");
                DeleteregisterByString(regMsiU8soft_x86, "{B7AE865A-791B-4C8A-B813-06BC6E79B116}");
                DeleteregisterByString(regMsiU8soft_x86, "{B7F76D73-44F5-4A16-8490-4D0F56E397BD}");
                DeleteregisterByString(regMsiU8soft_x86, "{C29B61D1-27F6-4B91-83F1-7D23E3B47DDD}");
                DeleteregisterByString(regMsiU8soft_x86, "{C371DFC0-7C1D-48AA-8EB3-BAE2125F921F}");
                DeleteregisterByString(regMsiU8soft_x86, "{C44EEA8D-4D83-468B-AF0F-A74D5A2BFD1B}");
                DeleteregisterByString(regMsiU8soft_x86, "{C7F51B39-F80D-4FDF-AC0B-665CE37DDEEB}");
                DeleteregisterByString(regMsiU8soft_x86, "{D057B835-1AB0-4439-945D-F3064030B8F3}");
                DeleteregisterByString(regMsiU8soft_x86, "{D1B612FA-71C3-4707-9E4B-D387306CB195}");
                DeleteregisterByString(regMsiU8soft_x86, "{D979201A-A74E-4705-A3A6-45D5B7F096CA}");
                DeleteregisterByString(regMsiU8soft_x86, "{DA024A96-5C95-4E9B-87FE-EC2906717AAC}");
                DeleteregisterByString(regMsiU8soft_x86, "{E1CDD5B7-8952-490D-80D6-0880AA011CE5}");
                DeleteregisterByString(regMsiU8soft_x86, "{E2117546-2B2B-4E8E-A1A6-B2457D4774DC}");
                DeleteregisterByString(regMsiU8soft_x86, "{E67B2A0A-CFBB-4CDF-BF00-3A9086414FD9}");
                DeleteregisterByString(regMsiU8soft_x86, "{F147E096-2126-41C8-BDA5-E2ED297F2DC3}");
                DeleteregisterByString(regMsiU8soft_x86, "{F29D733D-C755-4F8D-85B1-1A8478D69A97}");
                DeleteregisterByString(regMsiU8soft_x86, "{F554F819-FDE7-406E-9095-A78CAABA22A6}");
                DeleteregisterByString(regMsiU8soft_x86, "{F7FA54DE-5590-4D95-A875-EC1EFB1281CD}");
                DeleteregisterByString(regMsiU8soft_x86, "{F9090D4A-18F7-4CB7-8677-F66F2AEA2D8A}");
                DeleteregisterByString(regMsiU8soft_x86, "{E9A2049E-FACF-4709-B81F-DCA7FD0B621E}");
                DeleteregisterByString(regMsiU8soft_x86, "{6F15ABFD-F426-43DE-A049-E5FEFC0F91A3}");
                DeleteregisterByString(regMsiU8soft_x86, "{78AF4430-4258-439C-8E1D-7525E7A3988B}");
                DeleteregisterByString(regMsiU8soft_x86, "{78AD4430-4259-438B-8E2D-7535E7A3988B}");
                DeleteregisterByString(regMsiU8soft_x86, "{BA130354-4F21-4FE6-951A-4FCEFD4702C2}");
                DeleteregisterByString(regMsiU8soft_x86, "{66F46BEA-8854-4050-9057-E3BDBC3C0687}");
                DeleteregisterByString(regMsiU8soft_x86, "{81973461-2B34-448C-9F70-FB4C1C1E2602}");
                DeleteregisterByString(regMsiU8soft_x86, "{7F1089E1-2A10-4BC5-BD07-53432671B339}");
                DeleteregisterByString(regMsiU8soft_x86, "{782E19C0-23C4-44A7-8772-F0C613297C17}");
                DeleteregisterByString(regMsiU8soft_x86, "{0101FF2B-33BE-451A-A7D1-7754DF2D4457}");
                DeleteregisterByString(regMsiU8soft_x86, "{582E19C0-23C4-44A7-8772-F0C623297C16}");
                DeleteregisterByString(regMsiU8soft_x86, "{4F9E553E-8F93-4754-B2BC-C3722DE2452C}");
                // These lower-case GUIDs still match key names stored in upper case, because
                // registry lookups ignore case.
                DeleteregisterByString(regMsiU8soft_x86, "{a3be837c-b5f3-44db-8c3a-afb0433d997f}");
                DeleteregisterByString(regMsiU8soft_x86, "{125966e5-636a-4a6e-9524-bef9b75b58f6}");
                DeleteregisterByString(regMsiU8soft_x86, "{a5ab8f2c-a705-4d26-86a8-a7498a8737de}");
                DeleteregisterByString(regMsiU8soft_x86, "{036aeaaa-e767-4592-bcd1-52d9c47b4324}");
                DeleteregisterByString(regMsiU8soft_x86, "{CD5E1010-A0BD-4FBF-B91D-9EE7AE514378}");
                DeleteregisterByString(regMsiU8soft_x86, "{c33e6a1c-4317-4921-b3dc-092acdb31484}");
                DeleteregisterByString(regMsiU8soft_x86, "{EF92679D-5761-4F0F-BD64-7EE96749B3D9}");
                DeleteregisterByString(regMsiU8soft_x86, "{FAA2082D-06E5-4CC2-9BD1-75D34CC1A52B}");
                DeleteregisterByString(regMsiU8soft_x86, "{EBE81197-4468-47F1-AD57-B1422CD734F9}");
                DeleteregisterByString(regMsiU8soft_x86, "{D33F1EBC-627D-4EA7-BB0A-95F38967188B}");
                DeleteregisterByString(regMsiU8soft_x86, "{6F26CF69-5612-4276-82B6-09DC5B9F12D0}");
                DeleteregisterByString(regMsiU8soft_x86, "{1D0AB63F-23CA-4D78-8475-58A78C5D6533}");
                // A key that an earlier line in this list already removed is no longer found, so a
                // repeated entry returns without doing anything.
                DeleteregisterByString(regMsiU8soft_x86, "{81973461-2B34-448C-9F70-FB4C1C1E2602}");
                DeleteregisterByString(regMsiU8soft_x86, "{61AF2C59-2D09-47C9-81E4-5E59B9DCDEA4}");
                DeleteregisterByString(regMsiU8soft_x86, "{8de00d6e-7467-4286-a9da-cc4fc3e02cf5}");
                DeleteregisterByString(regMsiU8soft_x86, "{2D20EB98-5A86-491F-8DFA-9C17B5A94352}");
                DeleteregisterByString(regMsiU8soft_x86, "{F23E3EB2-4BD7-4BF6-B3AE-CDABF1BAD11D}");
                DeleteregisterByString(regMsiU8soft_x86, "{50120000-1105-0000-0000-0000000FF1CE}");
                DeleteregisterByString(regMsiU8soft_x86, "{EF499045-16D7-4073-852B-E8238317001D}");
                DeleteregisterByString(regMsiU8soft_x86, "{F9E5EB0A-2DE2-4AE2-9ABD-35E9D079F503}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000001}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000002}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000003}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000004}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000005}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000006}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000007}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000008}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-000000000009}");
                DeleteregisterByString(regMsiU8soft_x86, "{a0000000-0000-0000-0000-00000000000a}");

            }

            // Mirror of the block above for the 32-bit view. On a system without a Wow6432Node
            // key, each call here finds no parent and returns without deleting.
            if(regMsiU8soft_x64 != null)
            {
            	DeleteregisterByString(regMsiU8soft_x64, "{03FC4463-C12B-40B8-A4D0-FB1654987C14}");
                DeleteregisterByString(regMsiU8soft_x64, "{096E3A78-5313-4FC5-8B3C-63E8EA599362}");
                DeleteregisterByString(regMsiU8soft_x64, "{0A6D4ADE-5188-4A59-9681-4BFF25E950F9}");
                DeleteregisterByString(regMsiU8soft_x64, "{0BA270DB-876E-4B4E-A0FC-89BE7CBFC623}");
                DeleteregisterByString(regMsiU8soft_x64, "{0EC7C9B6-61A0-43B5-B174-8DC6511BD2F7}");
                DeleteregisterByString(regMsiU8soft_x64, "{0EE3EEAC-D612-4B72-8795-CAE90510878A}");
                DeleteregisterByString(regMsiU8soft_x64, "{0FAC7C1F-FAF9-4EA6-8CC6-87F1DC30E72F}");
                DeleteregisterByString(regMsiU8soft_x64, "{0FFB5988-4B88-4B14-9030-4BB3FF0C1F2F}");
                DeleteregisterByString(regMsiU8soft_x64, "{17A6ADEB-7CAC-440A-AC71-122D66E10132}");
                DeleteregisterByString(regMsiU8soft_x64, "{2166C7C8-B032-4A45-8C47-88ED6270BC5F}");
                DeleteregisterByString(regMsiU8soft_x64, "{21B42064-DDA6-4231-A31E-5E3732D1744D}");
                DeleteregisterByString(regMsiU8soft_x64, "{224DF229-95E5-4927-9DBE-D48320D1F05E}");
                DeleteregisterByString(regMsiU8soft_x64, "{28AFDE6B-54E6-4D5D-8407-26126267722A}");
                DeleteregisterByString(regMsiU8soft_x64, "{28B6C62A-D9DD-4352-80D2-C258F86F85F3}");
                DeleteregisterByString(regMsiU8soft_x64, "{29935392-23EB-4FC7-AC8A-308D7101B133}");
                DeleteregisterByString(regMsiU8soft_x64, "{2C29F6CF-2AC1-46A6-875D-D9FEDAA00770}");
                DeleteregisterByString(regMsiU8soft_x64, "{2FF13841-EB92-4A67-849A-872FC4847F4A}");
                DeleteregisterByString(regMsiU8soft_x64, "{3FD62FE5-F4B9-4C69-BC11-EC9531A69A41}");
                DeleteregisterByString(regMsiU8soft_x64, "{402D419C-1AC3-42CA-8484-311C0BBBF7CC}");
                DeleteregisterByString(regMsiU8soft_x64, "{434FD333-A5E4-4A4E-BA45-A72EEECC8A4C}");
                DeleteregisterByString(regMsiU8soft_x64, "{44D5956A-868C-4FBD-8C04-9C70A7AAF39A}");
                DeleteregisterByString(regMsiU8soft_x64, "{4644C0A7-90C0-468F-BFEB-3B6C352D0C9D}");
                DeleteregisterByString(regMsiU8soft_x64, "{47D6FBCA-D9AD-4D4A-B6D8-AA16FBB6676E}");
                DeleteregisterByString(regMsiU8soft_x64, "{4EAB69F1-1A21-4690-82AD-AAF6B4653E36}");
                DeleteregisterByString(regMsiU8soft_x64, "{4EB76A0F-9902-4FF6-9D21-2B6C881FF706}");
                DeleteregisterByString(regMsiU8soft_x64, "{4F546DF9-E985-4C3A-A8E7-98BCE3D65A5D}");
                DeleteregisterByString(regMsiU8soft_x64, "{501E0D28-2182-4B44-BCF2-DB3757ECFAF4}");
                DeleteregisterByString(regMsiU8soft_x64, "{56106E75-31E9-4C12-BA0E-6C791FF65418}");
                DeleteregisterByString(regMsiU8soft_x64, "{582E19C0-23C4-44A7-8772-F0C613297C16}");
                DeleteregisterByString(regMsiU8soft_x64, "{5C1C45AF-75A5-43C1-8768-06DC3D7F1B46}");
                DeleteregisterByString(regMsiU8soft_x64, "{63C31F73-6488-4784-99F2-C9FE2E77222E}");
                DeleteregisterByString(regMsiU8soft_x64, "{69B07330-FFD4-46C9-A8E4-7D4AF78DA495}");
                DeleteregisterByString(regMsiU8soft_x64, "{6BF16486-4C92-4E21-8103-67FCA1CB12A6}");
                DeleteregisterByString(regMsiU8soft_x64, "{6D0C9977-C0B5-4CE7-BE42-C1CFD7DB42D7}");
                DeleteregisterByString(regMsiU8soft_x64, "{7303FF34-69E0-473E-817B-C27728E77073}");
                DeleteregisterByString(regMsiU8soft_x64, "{7DED3042-9870-4504-95CB-7E1396A12DD5}");
                DeleteregisterByString(regMsiU8soft_x64, "{7EE78EC5-5F48-4A6B-A949-8AE165ADD06E}");
                DeleteregisterByString(regMsiU8soft_x64, "{8641ACF9-EEC4-4ED0-96ED-F1F651EBC401}");
                DeleteregisterByString(regMsiU8soft_x64, "{865041D6-C60F-46A3-948F-B6AFEEB1D347}");
                DeleteregisterByString(regMsiU8soft_x64, "{87D8570F-5D85-430A-97F5-1721592B14D5}");
                DeleteregisterByString(regMsiU8soft_x64, "{8EC2754D-4735-4379-B979-DB6E1F1AB8FB}");
                DeleteregisterByString(regMsiU8soft_x64, "{93D5982C-37FC-47DF-AD0A-16B3B05D6A97}");
                DeleteregisterByString(regMsiU8soft_x64, "{9BDE162C-7BCD-4722-B879-F4B6B7CF79B8}");
                DeleteregisterByString(regMsiU8soft_x64, "{9ED67696-FCF0-4E8B-9BCD-975D86A4104D}");
                DeleteregisterByString(regMsiU8soft_x64, "{A33E5DFC-4075-454B-807D-10A63EE5E0A7}");
                DeleteregisterByString(regMsiU8soft_x64, "{A9304A69-3AB7-4FC1-9C37-6D797E94213E}");
                DeleteregisterByString(regMsiU8soft_x64, "{ADB273B6-59CC-4A51-83A3-C69A0249ABDE}");
                DeleteregisterByString(regMsiU8soft_x64, "{B2D6C198-095C-4A26-9840-98836AF70F23}");
                DeleteregisterByString(regMsiU8soft_x64, "{B3470B1E-54CC-4DAB-AD77-881A1617037E}");
                DeleteregisterByString(regMsiU8soft_x64, "{B7AE865A-791B-4C8A-B813-06BC6E79B116}");
                DeleteregisterByString(regMsiU8soft_x64, "{B7F76D73-44F5-4A16-8490-4D0F56E397BD}");
                DeleteregisterByString(regMsiU8soft_x64, "{C29B61D1-27F6-4B91-83F1-7D23E3B47DDD}");
                DeleteregisterByString(regMsiU8soft_x64, "{C371DFC0-7C1D-48AA-8EB3-BAE2125F921F}");
                DeleteregisterByString(regMsiU8soft_x64, "{C44EEA8D-4D83-468B-AF0F-A74D5A2BFD1B}");
                DeleteregisterByString(regMsiU8soft_x64, "{C7F51B39-F80D-4FDF-AC0B-665CE37DDEEB}");
                DeleteregisterByString(regMsiU8soft_x64, "{D057B835-1AB0-4439-945D-F3064030B8F3}");
                DeleteregisterByString(regMsiU8soft_x64, "{D1B612FA-71C3-4707-9E4B-D387306CB195}");
                DeleteregisterByString(regMsiU8soft_x64, "{D979201A-A74E-4705-A3A6-45D5B7F096CA}");
                DeleteregisterByString(regMsiU8soft_x64, "{DA024A96-5C95-4E9B-87FE-EC2906717AAC}");
                DeleteregisterByString(regMsiU8soft_x64, "{E1CDD5B7-8952-490D-80D6-0880AA011CE5}");
                DeleteregisterByString(regMsiU8soft_x64, "{E2117546-2B2B-4E8E-A1A6-B2457D4774DC}");
                DeleteregisterByString(regMsiU8soft_x64, "{E67B2A0A-CFBB-4CDF-BF00-3A9086414FD9}");
                DeleteregisterByString(regMsiU8soft_x64, "{F147E096-2126-41C8-BDA5-E2ED297F2DC3}");
                DeleteregisterByString(regMsiU8soft_x64, "{F29D733D-C755-4F8D-85B1-1A8478D69A97}");
                DeleteregisterByString(regMsiU8soft_x64, "{F554F819-FDE7-406E-9095-A78CAABA22A6}");
                DeleteregisterByString(regMsiU8soft_x64, "{F7FA54DE-5590-4D95-A875-EC1EFB1281CD}");
                DeleteregisterByString(regMsiU8soft_x64, "{F9090D4A-18F7-4CB7-8677-F66F2AEA2D8A}");
                DeleteregisterByString(regMsiU8soft_x64, "{E9A2049E-FACF-4709-B81F-DCA7FD0B621E}");
                DeleteregisterByString(regMsiU8soft_x64, "{6F15ABFD-F426-43DE-A049-E5FEFC0F91A3}");
                DeleteregisterByString(regMsiU8soft_x64, "{78AF4430-4258-439C-8E1D-7525E7A3988B}");
                DeleteregisterByString(regMsiU8soft_x64, "{78AD4430-4259-438B-8E2D-7535E7A3988B}");
                DeleteregisterByString(regMsiU8soft_x64, "{BA130354-4F21-4FE6-951A-4FCEFD4702C2}");
                DeleteregisterByString(regMsiU8soft_x64, "{66F46BEA-8854-4050-9057-E3BDBC3C0687}");
                DeleteregisterByString(regMsiU8soft_x64, "{81973461-2B34-448C-9F70-FB4C1C1E2602}");
                DeleteregisterByString(regMsiU8soft_x64, "{7F1089E1-2A10-4BC5-BD07-53432671B339}");
                DeleteregisterByString(regMsiU8soft_x64, "{782E19C0-23C4-44A7-8772-F0C613297C17}");
                DeleteregisterByString(regMsiU8soft_x64, "{0101FF2B-33BE-451A-A7D1-7754DF2D4457}");
                DeleteregisterByString(regMsiU8soft_x64, "{582E19C0-23C4-44A7-8772-F0C623297C16}");
                DeleteregisterByString(regMsiU8soft_x64, "{4F9E553E-8F93-4754-B2BC-C3722DE2452C}");
                DeleteregisterByString(regMsiU8soft_x64, "{a3be837c-b5f3-44db-8c3a-afb0433d997f}");
                DeleteregisterByString(regMsiU8soft_x64, "{125966e5-636a-4a6e-9524-bef9b75b58f6}");
                DeleteregisterByString(regMsiU8soft_x64, "{a5ab8f2c-a705-4d26-86a8-a7498a8737de}");
                DeleteregisterByString(regMsiU8soft_x64, "{036aeaaa-e767-4592-bcd1-52d9c47b4324}");
                DeleteregisterByString(regMsiU8soft_x64, "{CD5E1010-A0BD-4FBF-B91D-9EE7AE514378}");
                DeleteregisterByString(regMsiU8soft_x64, "{c33e6a1c-4317-4921-b3dc-092acdb31484}");
                DeleteregisterByString(regMsiU8soft_x64, "{EF92679D-5761-4F0F-BD64-7EE96749B3D9}");
                DeleteregisterByString(regMsiU8soft_x64, "{FAA2082D-06E5-4CC2-9BD1-75D34CC1A52B}");
                DeleteregisterByString(regMsiU8soft_x64, "{EBE81197-4468-47F1-AD57-B1422CD734F9}");
                DeleteregisterByString(regMsiU8soft_x64, "{D33F1EBC-627D-4EA7-BB0A-95F38967188B}");
                DeleteregisterByString(regMsiU8soft_x64, "{6F26CF69-5612-4276-82B6-09DC5B9F12D0}");
                DeleteregisterByString(regMsiU8soft_x64, "{1D0AB63F-23CA-4D78-8475-58A78C5D6533}");
                DeleteregisterByString(regMsiU8soft_x64, "{81973461-2B34-448C-9F70-FB4C1C1E2602}");
                DeleteregisterByString(regMsiU8soft_x64, "{61AF2C59-2D09-47C9-81E4-5E59B9DCDEA4}");
                DeleteregisterByString(regMsiU8soft_x64, "{8de00d6e-7467-4286-a9da-cc4fc3e02cf5}");
                DeleteregisterByString(regMsiU8soft_x64, "{2D20EB98-5A86-491F-8DFA-9C17B5A94352}");
                DeleteregisterByString(regMsiU8soft_x64, "{F23E3EB2-4BD7-4BF6-B3AE-CDABF1BAD11D}");
                DeleteregisterByString(regMsiU8soft_x64, "{50120000-1105-0000-0000-0000000FF1CE}");
                DeleteregisterByString(regMsiU8soft_x64, "{EF499045-16D7-4073-852B-E8238317001D}");
                DeleteregisterByString(regMsiU8soft_x64, "{F9E5EB0A-2DE2-4AE2-9ABD-35E9D079F503}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000001}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000002}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000003}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000004}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000005}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000006}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000007}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000008}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-000000000009}");
                DeleteregisterByString(regMsiU8soft_x64, "{a0000000-0000-0000-0000-00000000000a}");
            }
        }
        /// <summary>
        /// Removes the MiniRas key and its ODBC data source, but only when the marker value inside
        /// MiniRas allows it. Unlike the other cleanups, it does not touch both views. Detect3264
        /// chooses one path set: a result of "64" examines only the Wow6432Node paths and "32" only
        /// the native ones. Any other result, including null when WMI returns no processor, skips
        /// both branches.
        /// </summary>
        public void DeleteRasRegister()
        {
            string regRas_x86 = "SOFTWARE\\Comexe Ras Sys\\MiniRas";
            string regRas_x86_b = "SOFTWARE\\Comexe Ras Sys";
            string regRas_x64 = "SOFTWARE\\Wow6432Node\\Comexe Ras Sys\\MiniRas";
            string regRas_x64_b ="SOFTWARE\\Wow6432Node\\Comexe Ras Sys";
            string value = "";
            // Detect3264 issues a new WMI query each time it is called, so the two width checks in
            // this method cost two queries.
            if (Detect3264() == "64")
            {
                // Returns null when MiniRas is absent, which skips the whole branch. A second run
                // after a successful cleanup therefore does nothing.
                RegistryKey registerkey_Ras_x64 = Registry.LocalMachine.OpenSubKey(regRas_x64, true);
                if (registerkey_Ras_x64 != null)
                {
                    // Convert.ToString turns a missing value (null) into an empty string and a
                    // DWORD 0 into "0". So a string "0" and a numeric 0 both pass the check below,
                    // while a missing value or a value of 1 does not.
                    value = Convert.ToString(registerkey_Ras_x64.GetValue("u8uninstallcheck"));
                    // Only a 0 marker allows deletion; any other value leaves MiniRas and the ODBC
                    // entries in place.
                    if(value == "0")
                    {
                    	// The parent is opened separately because DeleteSubKey must be called on
                    	// the parent of the key being removed.
                    	RegistryKey registerkey_Ras_x64_b = Registry.LocalMachine.OpenSubKey(regRas_x64_b, true);
                    	// DeleteSubKey, not DeleteSubKeyTree, is used here. It throws
                    	// InvalidOperationException if MiniRas has child keys, and then the ODBC
                    	// steps below do not run.
                    	registerkey_Ras_x64_b.DeleteSubKey("MiniRas");
                    	System.Console.WriteLine("删除注册表项："+registerkey_Ras_x64_b.Name+"\\MiniRas");
                    	// A data source has two parts: its own key under ODBC.INI holding its
                    	// settings, and a value naming it under ODBC Data Sources. Both are
                    	// removed so neither half is left behind.
                    	DeleteRegisterGivePath("SOFTWARE\\Wow6432Node\\ODBC\\ODBC.INI","RasMySql");
                        DeleteRegisterValueGivePath("SOFTWARE\\Wow6432Node\\ODBC\\ODBC.INI\\ODBC Data Sources","RasMySql");
                    }
                }
            }
            // Tested separately rather than as an else. For a width of "64" only the branch above
            // matches, and for "32" only this one.
            if(Detect3264() == "32")
            {
                RegistryKey registerkey_Ras_x86 = Registry.LocalMachine.OpenSubKey(regRas_x86, true);
                if (registerkey_Ras_x86 != null)
                {
                    value  = Convert.ToString(registerkey_Ras_x86.GetValue("u8uninstallcheck"));
                    if(value == "0")
                    {
                    	RegistryKey registerkey_Ras_x86_b = Registry.LocalMachine.OpenSubKey(regRas_x86_b, true);
                    	registerkey_Ras_x86_b.DeleteSubKey("MiniRas");
                    	System.Console.WriteLine("删除注册表项："+registerkey_Ras_x86_b.Name+"\\MiniRas");
                    	// Native ODBC paths, matching the native MiniRas path used in this branch.
                    	DeleteRegisterGivePath("SOFTWARE\\ODBC\\ODBC.INI","RasMySql");
                        DeleteRegisterValueGivePath("SOFTWARE\\ODBC\\ODBC.INI\\ODBC Data Sources","RasMySql");
                    }
                }
            }
        }


        /// <summary>
        /// Deletes a single child key under an HKEY_LOCAL_MACHINE path when both exist, and prints
        /// its full name. Values inside the child go with it. DeleteSubKey requires the child to
        /// have no subkeys of its own; otherwise an InvalidOperationException is thrown. A missing
        /// parent or child returns without change.
        /// </summary>
        public void DeleteRegisterGivePath(string registerkey,string subkey)
        {
            RegistryKey registerkeyOdbc = Registry.LocalMachine.OpenSubKey(registerkey, true);
            // The child is opened read-only just to test that it exists, because DeleteSubKey with
            // its default arguments throws ArgumentException for a missing key.
            if(registerkeyOdbc != null && registerkeyOdbc.OpenSubKey(subkey) != null)
            {
                registerkeyOdbc.DeleteSubKey(subkey);
                // Name is the full path including the HKEY_LOCAL_MACHINE prefix, so the message
                // reads, for example, HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\RasMySql.
                System.Console.WriteLine("删除注册表项："+registerkeyOdbc.Name+"\\"+subkey);
            }
        }
        /// <summary>
        /// 只删除注册表项中的一个值（如 ODBC Data Sources 中的一个数据源），不动其他的值
        /// </summary>
        public void DeleteRegisterValueGivePath(string registerkey,string valuename)
        {
            // Opened for writing because DeleteValue needs write access on the key that holds the
            // value. A missing key gives null, and the method returns.
            RegistryKey registerkeyOdbc = Registry.LocalMachine.OpenSubKey(registerkey, true);
            // GetValue returns null for a missing value, and DeleteValue(name) throws
            // ArgumentException when the value is absent. This test lets a repeat run return
            // without error.
            if(registerkeyOdbc != null && registerkeyOdbc.GetValue(valuename) != null)
            {
                registerkeyOdbc.DeleteValue(valuename);
                // Name already carries the HKEY_LOCAL_MACHINE prefix, so the message shows the
                // full path of the removed value.
                System.Console.WriteLine("删除注册表值："+registerkeyOdbc.Name+"\\"+valuename);
            }
        }
        /// <summary>
        /// Removes the FEATURE_USE_WINDOWEDSELECTCONTROL key from the browser FeatureControl
        /// settings, first in the 32-bit view and then in the native view. The per-program values
        /// stored inside that key are removed with it, because the subtree is deleted.
        /// </summary>
        public void DeleteInternetExplorer()
        {
            DeleteregisterByString("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl", "FEATURE_USE_WINDOWEDSELECTCONTROL");
            DeleteregisterByString("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl", "FEATURE_USE_WINDOWEDSELECTCONTROL");
        }

        /// <summary>
        /// Removes event source registrations under the Application event log. Four sources are
        /// removed from ControlSet001. The last call goes through CurrentControlSet, the link
        /// Windows keeps to the active control set, and does nothing if the source is already gone
        /// through that same set.
        /// </summary>
        public void DeleteEventlog()
        {
            // Each source key holds the settings the event log uses to find that source's message
            // files, so deleting it unregisters the source.
            DeleteregisterByString("SYSTEM\\ControlSet001\\Services\\Eventlog\\Application", "UTUService");
            DeleteregisterByString("SYSTEM\\ControlSet001\\Services\\Eventlog\\Application", "U8DispatchService");
            DeleteregisterByString("SYSTEM\\ControlSet001\\Services\\Eventlog\\Application", "UFIDA.U8.Report.SLReportService");
            DeleteregisterByString("SYSTEM\\ControlSet001\\Services\\Eventlog\\Application", "UFReportService");
            DeleteregisterByString("SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Application", "UTUService");
        }
        /// <summary>
        /// Core helper for most cleanups. It opens regkey under HKEY_LOCAL_MACHINE for writing,
        /// checks that subkey exists, then deletes subkey with every key and value beneath it. A
        /// missing parent or child is a silent no-op, so callers can pass paths that may not exist
        /// on this machine. A key the process may not open for writing throws a SecurityException,
        /// which ends the calling method.
        /// </summary>
        public void DeleteregisterByString(string regkey, string subkey)
        {
            RegistryKey registerkey = Registry.LocalMachine.OpenSubKey(regkey, true);
            // The OpenSubKey test is needed because DeleteSubKeyTree(name) throws
            // ArgumentException when the subkey is missing.
            if (registerkey != null && registerkey.OpenSubKey(subkey) != null)
            {
                registerkey.DeleteSubKeyTree(subkey);
                // Printed only after the delete succeeds, so each console line reflects a key that
                // was actually removed.
                System.Console.WriteLine("删除注册表项："+registerkey.Name+"\\"+subkey);
            }

        }
        /// <summary>
        /// Returns the processor address width as a string, "32" or "64", by asking WMI for the
        /// AddressWidth property of Win32_Processor on the local machine. The loop keeps the value
        /// from the last processor returned, so on a multi-processor machine the last one decides.
        /// If the query yields no rows, the method returns null, which DeleteRasRegister treats as
        /// neither width.
        /// </summary>
        public string Detect3264()
        {
            // Default options are used, so the query runs with the current user's credentials.
            ConnectionOptions conn = new ConnectionOptions();
            // The scope path names only the machine, so the default namespace root\cimv2 is used;
            // Win32_Processor lives there.
            ManagementScope scope = new ManagementScope("\\\\localhost", conn);

            // Only AddressWidth is selected, keeping each returned object small.
            ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
            ManagementObjectSearcher result = new ManagementObjectSearcher(scope, query);
            // Get runs the query here; the collection is enumerated once below.
            ManagementObjectCollection processor = result.Get();
            
            string addressWidth = null;
            foreach (ManagementObject obj in processor)
            {
                // Each pass overwrites the previous result. With two processors both reporting 64,
                // the method returns "64". ToString turns the numeric property into the text that
                // callers compare against.
                addressWidth = obj["AddressWidth"].ToString();
            }
            
            // Null when the loop never ran, otherwise the width text of the last processor seen.
            return addressWidth;
        }
        
    }
}
