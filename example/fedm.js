// The host's part: loads connectFedm once, then calls the function named by each argument,
// handing Invoke the JSON argument that follows the name, and prints each result as JSON.
// node example/fedm.js connect scan readMultipleBlocks '{"tagKey":"E002240000000001","firstDataBlock":0,"noOfDataBlocks":2}'
const path = require('path');
const edge = require('edge-js');

const fedm = edge.func({
    assemblyFile: path.join(__dirname, '..', 'build', 'connectFedm.dll'),
    typeName: 'connectFedm.Startup',
    methodName: 'Invoke'
});

const args = process.argv.slice(2);
for (let i = 0; i < args.length; i++) {
    const name = args[i];
    const params = (args[i + 1] || '').startsWith('{') ? JSON.parse(args[++i]) : null;
    console.log(name + ': ' + JSON.stringify(fedm(params, true)[name](null, true)));
}
