// Stand-in for the desktop shell that hosts the kiosk app's UI (a WebView2 window on Windows), which
// cannot be had here. It starts the app (or connects to one already running), opens it in chromium
// (playwright-core), takes each message that the page posts through window.chrome.webview.postMessage
// (js/interop.js: a serialised Fit.ZenmeNix.Shared.HostMessage) and answers it as the shell does,
// with a POST of {payload, payloadType} to api/HostMessage/Post:
// - SelectDirectory, SelectFileToOpen, SelectFileToSave: with the path that the person using it types
//   on the terminal (an empty line cancels), or, for automation, the next of the answers set in the
//   settings ("Answers") or in the environment variable DESKTOP_SHELL_ANSWERS (a JSON list);
// - OpenDirectory: shows that folder's content on the terminal;
// - QuitApplication: closes the window and stops the app it started, then itself.
// usage: node shell.js [settings.json]   (default: DesktopShell.json beside this file)
'use strict';
const fs = require('fs');
const os = require('os');
const path = require('path');
const readline = require('readline');
const { spawn } = require('child_process');
const { chromium } = require('playwright-core');

const settingsFile = process.argv[2] || path.join(__dirname, 'DesktopShell.json');
// Whole-line // comments are allowed in the settings, as in the project's other settings files.
const settings = JSON.parse(fs.readFileSync(settingsFile, 'utf8').split('\n').filter(x => !x.trim().startsWith('//')).join('\n'));
const answers = [...(process.env.DESKTOP_SHELL_ANSWERS ? JSON.parse(process.env.DESKTOP_SHELL_ANSWERS) : settings.Answers || [])];

let app, context, terminal, pendingQuestion, stopping;
let messages = Promise.resolve();

// The next answer: from the given answers while any are left, then from the terminal; a closed
// terminal cancels.
function ask(question) {
  if (answers.length > 0) {
    const answer = String(answers.shift());
    console.log(question + answer);
    return Promise.resolve(answer);
  }
  if (!terminal) {
    terminal = readline.createInterface({ input: process.stdin, output: process.stdout });
    terminal.on('close', () => { terminal.closed = true; pendingQuestion?.(''); });
  }
  if (terminal.closed) return Promise.resolve('');
  return new Promise(resolve => {
    pendingQuestion = resolve;
    terminal.question(question, resolve);
  });
}

const isDirectory = x => fs.existsSync(x) && fs.statSync(x).isDirectory();
const isFile = x => fs.existsSync(x) && fs.statSync(x).isFile();

// Asks until the answer is a path that fits (relative ones start at the message's initial folder);
// '' when cancelled.
async function askPath(question, message, fits) {
  while (true) {
    const answer = (await ask(`${question} (empty: cancel): `)).trim();
    if (answer === '') return '';
    const full = path.resolve(message.InitialDirectory || process.cwd(), answer);
    if (fits(full)) return full;
    console.log(`Not possible here: ${full}`);
  }
}

// The dialog's own texts, as the shell's dialogs show them.
const describe = (name, message) => `${name}${Object.entries(message).filter(([, v]) => v !== null && v !== '' && v !== false).map(([k, v]) => `\n  ${k}: ${v}`).join('')}\n`;

// Each kind of message by its nested class name in HostMessages; a returned object is the payload of
// the message's Response.
const handlers = {
  SelectDirectory: async m => {
    // With ShowNewFolderButton a new folder may be named, as the dialog's button makes one.
    const folder = await askPath(`${describe('Select a folder', m)}Folder`, m, x => isDirectory(x) || (m.ShowNewFolderButton && isDirectory(path.dirname(x))));
    if (folder) fs.mkdirSync(folder, { recursive: true });
    return { SelectedDirectory: folder };
  },
  SelectFileToOpen: async m => ({ FilePath: await askPath(`${describe('Open a file', m)}File`, m, isFile) }),
  SelectFileToSave: async m => {
    let file = await askPath(`${describe('Save as', m)}File (or a folder for ${m.FileName || 'the given name'})`, m,
      x => isDirectory(x) ? !!m.FileName : isDirectory(path.dirname(x)));
    if (file && isDirectory(file)) file = path.join(file, m.FileName);
    if (file && !path.extname(file) && m.DefaultExt) file += m.DefaultExt.startsWith('.') ? m.DefaultExt : '.' + m.DefaultExt;
    return { FilePath: file };
  },
  OpenDirectory: async m => {
    console.log(`Folder ${m.DirectoryPath}:`);
    if (!isDirectory(m.DirectoryPath)) return console.log('  (no such folder)');
    for (const entry of fs.readdirSync(m.DirectoryPath, { withFileTypes: true })) console.log(`  ${entry.name}${entry.isDirectory() ? '/' : ''}`);
  },
  QuitApplication: async () => quit(0),
};

async function handle(json) {
  const message = JSON.parse(json);
  // PayloadType is an assembly-qualified name, e.g. "Fit.ZenmeNix.Shared.HostMessages+SelectDirectory, Fit.ZenmeNix.Shared, ...".
  const typeName = message.PayloadType.split(',')[0];
  const handler = handlers[typeName.split('+').pop()];
  if (!handler) return console.log(`The shell does not know the message ${typeName}`);
  const response = await handler(JSON.parse(message.Payload));
  if (response === undefined || stopping) return;
  const result = await fetch(new URL('api/HostMessage/Post', settings.Url), {
    method: 'POST',
    headers: { 'Content-Type': 'application/json' },
    body: JSON.stringify({ payload: JSON.stringify(response), payloadType: message.PayloadType.replace(typeName, typeName + '+Response') }),
  });
  if (!result.ok) console.log(`api/HostMessage/Post answered ${result.status}`);
}

// Closes the window, stops the app that the shell started and ends the shell.
async function quit(code) {
  if (stopping) return;
  stopping = true;
  console.log('Quitting');
  await context?.close().catch(() => {});
  if (app && app.exitCode === null) {
    const exited = new Promise(resolve => app.once('exit', resolve));
    process.kill(-app.pid, 'SIGTERM');
    const timer = setTimeout(() => process.kill(-app.pid, 'SIGKILL'), 15000);
    await exited;
    clearTimeout(timer);
  }
  terminal?.close();
  process.exit(code);
}

async function startApp() {
  if (!settings.AppCommand?.length) return;
  const log = path.resolve(os.tmpdir(), settings.AppLog || 'desktop-shell-app.log');
  const output = fs.openSync(log, 'w');
  console.log(`Starting the app (${settings.AppCommand.join(' ')}); its output: ${log}`);
  // Its own process group, so that stopping it stops what it starts (dotnet run starts the app).
  app = spawn(settings.AppCommand[0], settings.AppCommand.slice(1), { cwd: __dirname, stdio: ['ignore', output, output], detached: true });
  app.on('exit', code => { if (!stopping) { console.log(`The app stopped (${code}); see ${log}`); quit(1); } });
}

async function waitForApp() {
  for (let i = 0; i < 600; i++) {
    try {
      if ((await (await fetch(new URL('api/Ping', settings.Url))).text()).includes('Pong')) return;
    } catch { }
    await new Promise(resolve => setTimeout(resolve, 1000));
  }
  throw new Error(`The app does not answer at ${settings.Url}`);
}

(async () => {
  process.on('SIGINT', () => quit(130));
  process.on('SIGTERM', () => quit(143));
  await startApp();
  await waitForApp();
  const headless = !process.env.DISPLAY && !process.env.WAYLAND_DISPLAY;
  context = await chromium.launchPersistentContext('', {
    executablePath: settings.Chromium,
    headless,
    viewport: headless ? { width: 1280, height: 800 } : null,
    args: ['--no-sandbox', '--disable-gpu', '--start-maximized', ...(settings.RemoteDebuggingPort ? [`--remote-debugging-port=${settings.RemoteDebuggingPort}`] : [])],
  });
  // The page's messages reach the shell as WebView2 hands them to the Windows shell.
  await context.exposeBinding('desktopShellPostMessage', (source, json) => {
    messages = messages.then(() => handle(json)).catch(error => console.log(`Message not answered: ${error.message}`));
  });
  await context.addInitScript(() => {
    window.chrome = window.chrome || {};
    window.chrome.webview = { postMessage: json => window.desktopShellPostMessage(json) };
  });
  // Closing the window ends the shell, as it does the desktop one.
  context.on('close', () => quit(0));
  const page = context.pages()[0] || await context.newPage();
  await page.goto(settings.Url);
  console.log(`The app is open at ${settings.Url}${headless ? ' (headless: no display)' : ''}`);
})().catch(error => { console.log(error.message); quit(1); });
