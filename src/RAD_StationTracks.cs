/*
 * Builds, loads and forwards to a proxy assembly generated from a text template. The static
 * constructor compiles the template into a DLL next to this assembly when that DLL is missing or
 * older than the template. It then loads the DLL and caches reflection handles for four methods
 * and one shared proxy instance. Each public method forwards its call to that shared instance.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
    class RAD_StationTracks
    {
        /// <summary>
        /// One proxy object serves every instance of this class, so all calls share its state.
        /// </summary>
        static object _subassemblyProxy = null;
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;
        /// <summary>
        /// Runs once, before the class is first used, so compiling and loading happen once per
        /// application domain.
        /// </summary>
        static RAD_StationTracks()
        {
            string currentAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(currentAssemblyPath, "6701ba65a8a0450fadbe0c4ae7fe95ac_Proxy.dll");
            string installPath = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(installPath, "ProxyDllTemplate.tpl");

            // Cases: DLL missing means compile. DLL present and template newer means compile. DLL
            // present and template missing or not newer means the existing DLL is reused.
            bool shouldCompile = false;
            if (!File.Exists(dllFile))
                shouldCompile = true;
            else
            {
                if (File.Exists(templateFile))
                {
                    DateTime dllFileLastWriteTime = File.GetLastWriteTime(dllFile);
                    DateTime templateFileLastWriteTime = File.GetLastWriteTime(templateFile);

                    if (dllFileLastWriteTime < templateFileLastWriteTime)
                        shouldCompile = true;
                }
            }

            if (shouldCompile)
            {
                string programText = File.ReadAllText(templateFile);
                // Placeholder tokens in the template text are replaced with literal values before
                // compiling.
                string compiledCode = programText.Replace("%SubassemblyClassName_Proxy%", "RAD_StationTracks");
                compiledCode = compiledCode.Replace("%XamlFileName_Proxy%", "6701ba65a8a0450fadbe0c4ae7fe95ac");
                compiledCode = compiledCode.Replace("%Version_Proxy%", "13.4.214.0");

                string[] refFiles = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                // Removes the outdated DLL so the compiler writes a fresh file at the same path.
                if (File.Exists(dllFile))
                    File.Delete(dllFile);

                CompileCodes(compiledCode, refFiles, dllFile);
            }
            // Loading runs whether or not compilation happened.
            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly subassemblyDll = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw, which the catch below reports with its cause.
                Type subassemblyType = subassemblyDll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RAD_StationTracks", true);
                // GetMethod looks up a public method by name only and returns null if none exists.
                _DrawMethod = subassemblyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");
                // CreateInstance needs a public parameterless constructor on the proxy type.
                _subassemblyProxy = Activator.CreateInstance(subassemblyType);
            }
            catch (Exception ex)
            {
                // Because this runs inside the static constructor, callers see the wrapped error
                // as a TypeInitializationException on first use of the class.
                throw new ApplicationException("Failed to load the proxy type from " + dllFile, ex);
            }
        }

        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDllPath)
        {
            // The third argument asks for debug information to be included.
            CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDllPath, true);
            compilerParams.GenerateExecutable = false;

            CSharpCodeProvider provider = new CSharpCodeProvider();
            try
            {
                CompilerResults results = provider.CompileAssemblyFromSource(compilerParams, sourceCodes);
                // Warnings are ignored. Any error aborts, and the message lists each error on its
                // own line.
                if (results.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine
                        + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
            finally
            {
                // Disposes the provider whether compilation succeeded or threw.
                if (provider != null)
                    provider.Dispose();
            }
        }

        /// <summary>
        /// Passing null arguments means the proxy method must take no parameters. Any return value
        /// is discarded, as in the three methods below.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
